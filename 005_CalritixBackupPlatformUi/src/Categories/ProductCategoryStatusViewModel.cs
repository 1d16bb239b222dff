/*
 * Drives the dialog that changes a product category's active state and asks for a reason.
 * TargetIsActive chooses between the activate and deactivate wording and picks a matching default
 * reason, while CategoryName feeds the header text. Validate, called before confirming, requires a
 * reason and, for Other, a non-blank note.
 */
using System.Collections.Generic;
using System.Linq;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Categories;

public sealed record ProductCategoryStatusReasonOption(string Value, string Label)
{
    public override string ToString() => Label;
}

public sealed class ProductCategoryStatusViewModel : ViewModelBase
{
    public ProductCategoryStatusViewModel()
    {
        // Matches the default TargetIsActive of false. ReasonOptions is already initialized here
        // because property initializers run before the constructor body.
        _selectedReason = ReasonOptions.FirstOrDefault(o => o.Value == "Discontinued") ?? ReasonOptions[0];
    }

    private ProductCategoryStatusReasonOption _selectedReason;
    private string? _note;
    private string? _validationMessage;
    private bool _targetIsActive;

    private string _categoryName = string.Empty;

    public string CategoryName
    {
        get => _categoryName;
        set
        {
            if (SetProperty(ref _categoryName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    public IReadOnlyList<ProductCategoryStatusReasonOption> ReasonOptions { get; } =
    [
        new("Reactivated", "Yeniden Aktifleştirme"),
        new("Discontinued", "Kategori Kaldırıldı"),
        new("Merged", "Başka Kategoriyle Birleştirildi"),
        new("Restructured", "Yeniden Yapılandırma"),
        new("Other", "Diğer"),
    ];

    /// <summary>
    /// Hedef durumu belirtir. Ayarlandığında header text buna göre güncellenir
    /// ve reason default'u hedefe göre seçilir.
    /// Default: false (Pasif Et akışı).
    /// </summary>
    public bool TargetIsActive
    {
        get => _targetIsActive;
        set
        {
            // Assigning the current value does nothing, so setting false on a new instance keeps
            // the default reason. A real change resets SelectedReason, discarding any earlier
            // pick.
            if (!SetProperty(ref _targetIsActive, value)) return;
            OnPropertyChanged(nameof(HeaderText));
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(ActionButtonLabel));

            var defaultValue = value ? "Reactivated" : "Discontinued";
            SelectedReason = ReasonOptions.FirstOrDefault(o => o.Value == defaultValue) ?? ReasonOptions[0];
        }
    }

    public string WindowTitle => TargetIsActive ? "Kategoriyi Aktif Et" : "Kategoriyi Pasif Et";
    /// <summary>
    /// Re-announced when CategoryName or TargetIsActive changes.
    /// </summary>
    public string HeaderText => TargetIsActive
        ? $"'{CategoryName}' kategorisini aktif yapmak üzeresiniz"
        : $"'{CategoryName}' kategorisini pasif yapmak üzeresiniz";
    public string ActionButtonLabel => TargetIsActive ? "Aktif Et" : "Pasif Et";

    public ProductCategoryStatusReasonOption SelectedReason
    {
        get => _selectedReason;
        set => SetProperty(ref _selectedReason, value);
    }

    public string? Note
    {
        get => _note;
        set => SetProperty(ref _note, value);
    }

    public string? ValidationMessage
    {
        get => _validationMessage;
        set
        {
            if (SetProperty(ref _validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    /// <summary>
    /// Has no backing field, so the ValidationMessage setter announces its change.
    /// </summary>
    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool Validate()
    {
        // Guards against a null reason, which the setter does not reject.
        if (SelectedReason is null)
        {
            ValidationMessage = "Bir gerekçe seçin.";
            return false;
        }

        // A note is required only for Other, and whitespace-only text counts as missing.
        if (SelectedReason.Value == "Other"
            && string.IsNullOrWhiteSpace(Note))
        {
            ValidationMessage = "\"Diğer\" seçildiğinde not zorunludur.";
            return false;
        }

        ValidationMessage = null;
        return true;
    }
}
