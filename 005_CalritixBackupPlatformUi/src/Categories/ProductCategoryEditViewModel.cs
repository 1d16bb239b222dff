/*
 * Holds the editable state of a product category for the edit dialog and checks it. Construction,
 * every change to Name, LoadFrom and Validate all run Revalidate, which keeps IsValid true exactly
 * when ValidationMessage is null. Only a blank or whitespace Name fails the check. LoadFrom fills
 * the fields from an existing row and switches to edit mode, and ToRequest copies the text fields
 * into a request for the caller.
 */
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Categories;

public sealed class ProductCategoryEditViewModel : ViewModelBase
{
    private string name = string.Empty;
    private string? code;
    private string? description;
    private string? validationMessage;
    private bool isValid;
    private bool currentIsActive;

    private string dialogTitle = "Yeni Kategori";

    public string DialogTitle
    {
        get => dialogTitle;
        set => SetProperty(ref dialogTitle, value);
    }

    /// <summary>
    /// Running the check here means a new, empty model starts invalid with "Ad zorunludur." already
    /// set, so HasValidationMessage is true before any typing.
    /// </summary>
    public ProductCategoryEditViewModel()
    {
        Revalidate();
    }

    private bool isEditMode;

    /// <summary>
    /// LoadFrom sets this to true.
    /// </summary>
    public bool IsEditMode
    {
        get => isEditMode;
        set => SetProperty(ref isEditMode, value);
    }

    public string Name
    {
        get => name;
        set
        {
            if (SetProperty(ref name, value))
                Revalidate();
        }
    }

    public string? Code
    {
        get => code;
        set => SetProperty(ref code, value);
    }

    public string? Description
    {
        get => description;
        set => SetProperty(ref description, value);
    }

    public bool CurrentIsActive
    {
        get => currentIsActive;
        set
        {
            if (SetProperty(ref currentIsActive, value))
                OnPropertyChanged(nameof(StatusDisplay));
        }
    }

    public string StatusDisplay => !CurrentIsActive ? "Pasif" : "Aktif";

    public string? ValidationMessage
    {
        get => validationMessage;
        private set
        {
            if (SetProperty(ref validationMessage, value))
                OnPropertyChanged(nameof(HasValidationMessage));
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    public void LoadFrom(ProductCategoryRow category)
    {
        Name = category.Name;
        Code = category.Code;
        Description = category.Description;
        CurrentIsActive = category.IsActive;

        IsEditMode = true;
        // Runs even when the loaded Name equals the current one, a case where the Name setter
        // skips Revalidate.
        Revalidate();
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            SetValidation("Ad zorunludur.");
            return;
        }
        SetValidation(null);
    }

    /// <summary>
    /// Setting both together keeps the invariant: a null message means valid, and any message means
    /// invalid.
    /// </summary>
    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        IsValid = message is null;
    }

    /// <summary>
    /// CurrentIsActive and IsEditMode are not copied; the request carries only Name, Code and
    /// Description.
    /// </summary>
    public ProductCategoryEditRequest ToRequest() => new()
    {
        Name = Name,
        Code = Code,
        Description = Description
    };
}
