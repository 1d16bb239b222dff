/*
 * Collects the version number, release notes and a mark-as-current flag for publishing a new
 * version, with the product name feeding the title. Changing VersionNumber reruns Revalidate,
 * which sets ValidationMessage and IsValid together. Validate repeats that check and hands the
 * result to the dialog's confirm handler.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

/// <summary>Yeni bir urun versiyonu yayinlayan diyalogun ViewModel'i (versiyon numarasi + surum notu).</summary>
public sealed class ProductVersionPublishViewModel : ViewModelBase
{
    private string versionNumber = string.Empty;
    private string? releaseNotes;
    private bool markAsCurrent = true;
    private string? validationMessage;
    private bool isValid;

    public ProductVersionPublishViewModel()
    {
        // Evaluates the empty initial number, so the view model starts invalid with the required
        // message until a number is set.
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

    /// <summary>Diyalog penceresinin basligi ("'<u>' icin yeni versiyon yayinla").</summary>
    public string HeaderText => $"'{ProductName}' için yeni versiyon yayınla";

    public string VersionNumber
    {
        get => versionNumber;
        set
        {
            if (SetProperty(ref versionNumber, value))
            {
                // Each real change revalidates, so when a caller prefills a suggested number the
                // message is cleared before the dialog opens.
                Revalidate();
            }
        }
    }

    public string? ReleaseNotes
    {
        get => releaseNotes;
        set => SetProperty(ref releaseNotes, value);
    }

    /// <summary>Yayinlanan versiyonun o anda dagitima sunulan guncel versiyonu olarak isaretlenip isaretlenmeyecegi. Varsayilan acik.</summary>
    public bool MarkAsCurrent
    {
        get => markAsCurrent;
        set => SetProperty(ref markAsCurrent, value);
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

    public bool Validate()
    {
        // Recomputes from the current number rather than returning the stored flag.
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // Whitespace-only counts as empty; any other text is accepted, since no format is enforced
        // here.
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
