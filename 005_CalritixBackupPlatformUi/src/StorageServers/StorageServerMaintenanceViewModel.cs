using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

/// <summary>
/// Bir depolama sunucusunun planlı bakım tarihini belirleme penceresinin ViewModel'i.
/// </summary>
public sealed class StorageServerMaintenanceViewModel : ViewModelBase
{
    private string serverName = string.Empty;

    /// <summary>Hangi sunucu için planlandığını göstermek üzere pencereye atanır.</summary>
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

    public string WindowTitle => "Bakım Planla";

    public string HeaderText => $"'{ServerName}' için planlı bakım tarihi";

    private DateTime? scheduledDate;
    public DateTime? ScheduledDate
    {
        get => scheduledDate;
        set
        {
            if (SetProperty(ref scheduledDate, value))
            {
                OnPropertyChanged("HasScheduledDate");
            }
        }
    }

    /// <summary>
    /// True while a date is chosen; the clear button is shown only then.
    /// </summary>
    public bool HasScheduledDate => ScheduledDate is not null;

    public void LoadFrom(DateTimeOffset? scheduledMaintenanceAtUtc)
    {
        // Keeps only the local calendar date of the stored instant and drops the time of day.
        ScheduledDate = scheduledMaintenanceAtUtc?.LocalDateTime.Date;
    }

    public void ClearScheduledDate()
    {
        ScheduledDate = null;
    }

    public DateTimeOffset? ToScheduledAtUtc()
    {
        if (ScheduledDate is not { } date)
        {
            return null;
        }

        // Gives local midnight of the chosen day with that day's own offset. In a UTC+3 zone this
        // is 21:00 UTC on the day before.
        return new DateTimeOffset(date, TimeZoneInfo.Local.GetUtcOffset(date));
    }
}
