/*
 * Edits the size of a server's latest capacity increase. LoadFrom copies the previous capacity,
 * the new capacity and the note from a change row. Validate requires the new capacity to exceed
 * the previous one, and ToNewTotalCapacityBytes converts the accepted GB figure to bytes.
 */
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed class StorageServerCapacityEditViewModel : ViewModelBase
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

    /// <summary>
    /// A plain property that raises no notification, which is why LoadFrom announces
    /// PreviousCapacityDisplay itself after setting it.
    /// </summary>
    public double PreviousCapacityGb { get; set; }

    /// <summary>
    /// N0 rounds to whole GB with group separators; for example, 1536.4 gives "1,536 GB" under an
    /// English culture.
    /// </summary>
    public string PreviousCapacityDisplay => $"{PreviousCapacityGb:N0} GB";

    public string HeaderText => $"'{ServerName}' sunucusunun en son kapasite artırımını düzenliyorsunuz";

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

    public void LoadFrom(StorageServerCapacityChangeRow change)
    {
        PreviousCapacityGb = change.PreviousCapacityGb;
        NewCapacityGbValue = change.NewCapacityGb;
        Note = change.Note;
        OnPropertyChanged(nameof(PreviousCapacityDisplay));
    }

    public bool Validate()
    {
        if (NewCapacityGbValue == null)
        {
            ValidationMessage = "Yeni kapasite geçerli bir sayı (GB) olmalıdır.";
            return false;
        }

        // Equal values fail too: a previous 500 with a new 500 is rejected, while 501 passes.
        if (NewCapacityGbValue <= PreviousCapacityGb)
        {
            ValidationMessage = $"Yeni kapasite bu artırımdan önceki kapasiteden ({PreviousCapacityDisplay}) büyük olmalıdır.";
            return false;
        }

        ValidationMessage = null;
        return true;
    }

    /// <summary>
    /// Converts binary GB to bytes and truncates, so 2 GB gives 2147483648 and an empty value gives
    /// 0.
    /// </summary>
    public long ToNewTotalCapacityBytes() =>
        (long)((NewCapacityGbValue ?? 0d) * 1024d * 1024d * 1024d);
}
