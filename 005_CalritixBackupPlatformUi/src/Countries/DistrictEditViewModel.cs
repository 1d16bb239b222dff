using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// İlçe ekleme/düzenleme penceresinin ViewModel'i — <c>Name</c> zorunlu tek alan.
/// </summary>
public sealed class DistrictEditViewModel : ViewModelBase
{
    private string name = string.Empty;

    private string? validationMessage;
    private bool isValid;

    /// <summary>Dialog pencere başlığı. Ekleme (varsayılan) "Yeni İlçe"; düzenlemede
    /// "İlçeyi Düzelt". Çağıran <c>DistrictsViewModel</c> set eder.</summary>
    public string DialogTitle { get; set; } = "Yeni İlçe";

    public DistrictEditViewModel()
    {
        // The form starts invalid because the name is empty.
        Revalidate();
    }

    public string Name
    {
        get => name;
        set { if (SetProperty(ref name, value)) { Revalidate(); } }
    }

    /// <summary>Zorunlu alan dolu değilse gösterilen türkçe mesaj.</summary>
    public string? ValidationMessage
    {
        get => validationMessage;
        private set { if (SetProperty(ref validationMessage, value)) { OnPropertyChanged(nameof(HasValidationMessage)); } }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    /// <summary>true: kaydet açık; false: zorunlu alan boş.</summary>
    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    /// <summary>
    /// Düzenleme modu: mevcut ilçenin değerlerini forma yükler (yeni ilçe için
    /// çağrılmaz, zorunlu alan boş başlar).
    /// </summary>
    public void LoadFrom(DistrictRow district)
    {
        Name = district.Name;
        // Forces validation even when the loaded name equals the current value and the setter does
        // nothing.
        Revalidate();
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // İlçede zorunlu tek alan Ad.
        if (string.IsNullOrWhiteSpace(Name))
        {
            ValidationMessage = "Ad zorunludur.";
            IsValid = false;
            return;
        }

        ValidationMessage = null;
        IsValid = true;
    }

    public DistrictEditRequest ToRequest() => new()
    {
        Name = Name.Trim(),
    };
}
