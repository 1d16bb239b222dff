/*
 * Backs the capacity increase form. The caller sets ServerName and CurrentCapacityGb, the user
 * enters a new total in GB and a note, and the dialog calls Validate before closing. Only a value
 * strictly above the current capacity passes, and ToNewTotalCapacityBytes then converts it to
 * bytes for the service call.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed class StorageServerCapacityIncreaseViewModel : ViewModelBase
{
    private double? newCapacityGbValue;
    private string? note;
    private string? validationMessage;

    private string serverName = string.Empty;

    public string ServerName
    {
        get => serverName;
        set
        {
            if (SetProperty(ref serverName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    private double currentCapacityGb;

    /// <summary>Detay ekranından açıldıysa gösterilecek mevcut ham kapasite.</summary>
    public double CurrentCapacityGb
    {
        get => currentCapacityGb;
        set
        {
            if (SetProperty(ref currentCapacityGb, value))
            {
                // CurrentCapacityDisplay is derived, so it is raised too. N0 formats with group
                // separators and no decimals, so 1500.4 shows as "1,500 GB" under an English
                // culture.
                OnPropertyChanged(nameof(CurrentCapacityDisplay));
            }
        }
    }

    public string CurrentCapacityDisplay => $"{CurrentCapacityGb:N0} GB";
    public string HeaderText => $"'{ServerName}' depolama sunucusunun kapasitesini artırmak üzeresiniz";

    public double? NewCapacityGbValue
    {
        get => newCapacityGbValue;
        set => SetProperty(ref newCapacityGbValue, value);
    }

    public string? Note
    {
        get => note;
        set => SetProperty(ref note, value);
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        set
        {
            if (SetProperty(ref validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool Validate()
    {
        // An empty or unparsable entry leaves the value null, which fails here before the
        // comparison.
        if (NewCapacityGbValue is null)
        {
            ValidationMessage = "Yeni kapasite geçerli bir sayı (GB) olmalıdır.";
            return false;
        }

        // Equal values fail: with 1000 GB current, 1000 is rejected and 1000.5 passes.
        if (NewCapacityGbValue <= CurrentCapacityGb)
        {
            ValidationMessage = $"Yeni kapasite mevcut kapasiteden ({CurrentCapacityDisplay}) büyük olmalıdır - kapasite SADECE artırılabilir.";
            return false;
        }

        // Clearing the message also turns HasValidationMessage false, hiding the earlier error.
        ValidationMessage = null;
        return true;
    }

    public long ToNewTotalCapacityBytes()
    {
        // Uses binary units: 500 GB × 1,073,741,824 = 536,870,912,000 bytes. The cast drops any
        // fractional byte, and a null value yields 0.
        return (long)(NewCapacityGbValue.GetValueOrDefault() * 1024d * 1024d * 1024d);
    }
}
