/*
 * Holds the editable version number and release notes of an existing version, plus a product name
 * used only in the title. Every change to the version number reruns Revalidate, which keeps
 * IsValid and ValidationMessage in step. LoadFrom fills the fields from a row, and Validate is the
 * final check the dialog calls before closing.
 */
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

/// <summary>Mevcut bir versiyonu duzenleyen dialogun ViewModel'i (versiyon numarasi + surum notu).</summary>
public sealed class ProductVersionEditViewModel : ViewModelBase
{
    private string versionNumber = string.Empty;
    private string? releaseNotes;
    private string? validationMessage;
    private bool isValid;

    public ProductVersionEditViewModel()
    {
        // Runs once, so a fresh instance starts invalid and shows the required-number message
        // before anything is loaded.
        Revalidate();
    }

    private string productName = string.Empty;

    /// <summary>Uygulamanin (urunun) adi; baslikta gosterilir.</summary>
    public string ProductName
    {
        get => productName;
        set
        {
            if (SetProperty(ref productName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>Diyalog penceresinin basligi ("'<u>' versiyonunu duzelt").</summary>
    public string HeaderText => $"'{ProductName}' versiyonunu düzelt";

    public string VersionNumber
    {
        get => versionNumber;
        set
        {
            if (SetProperty(ref versionNumber, value))
            {
                Revalidate();
            }
        }
    }

    public string? ReleaseNotes
    {
        get => releaseNotes;
        set => SetProperty(ref releaseNotes, value);
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        private set
        {
            if (SetProperty(ref validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    /// <summary>Mevcut bir versiyon satirini bu dialoga yukler.</summary>
    public void LoadFrom(ProductVersionRow row)
    {
        // Assigning through the property triggers revalidation, so a loaded blank number shows the
        // message at once. Release notes are never validated.
        VersionNumber = row.VersionNumber;
        ReleaseNotes = row.ReleaseNotes;
    }

    public bool Validate()
    {
        // Re-evaluates instead of trusting the cached flag, then returns the fresh result.
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // This is the only rule: the number needs a non-whitespace character. "  " fails and "2.0"
        // passes; no format is checked.
        if (string.IsNullOrWhiteSpace(VersionNumber))
        {
            ValidationMessage = "Versiyon numarası zorunludur.";
            IsValid = false;
            return;
        }

        ValidationMessage = null;
        IsValid = true;
    }
}
