/*
 * Holds the schedule/edit maintenance-plan form. Title, ScheduledDate and the lead-day setting
 * each re-run Revalidate, which writes only ValidationMessage. HasValidationMessage and IsValid
 * are derived from that message, and its setter announces both. PlanId only switches the dialog
 * title. Once the form is valid, ToScheduledAtUtc turns the picked date into an offset timestamp.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.MaintenancePlans;

/// <summary>
/// Bakım planı ekleme/düzenleme modalının ViewModel'i. Başlığı ve planlanan tarihin bugünden en az
/// <see cref="MinimumNotificationLeadDays"/> + 1 gün sonrası olmasını doğrular.
/// </summary>
public sealed class PlatformMaintenancePlanEditViewModel : ViewModelBase
{
    private string title = string.Empty;
    private string? description;
    private DateTime? scheduledDate;
    /// <summary>
    /// With the default of 3, the earliest accepted date is today plus 4 days.
    /// </summary>
    private int minimumNotificationLeadDays = 3;
    private string? validationMessage;

    /// <summary>
    /// Runs the checks once so an empty dialog starts invalid and cannot be confirmed.
    /// </summary>
    public PlatformMaintenancePlanEditViewModel()
    {
        Revalidate();
    }

    private Guid? planId;

    /// <summary>
    /// Null means a new plan. Setting an id re-announces DialogTitle, so the header switches to the
    /// edit wording.
    /// </summary>
    public Guid? PlanId
    {
        get => planId;
        set
        {
            if (SetProperty(ref planId, value))
            {
                OnPropertyChanged(nameof(DialogTitle));
            }
        }
    }

    public string DialogTitle => PlanId is null ? "Yeni Bakım Planla" : "Bakım Planını Düzenle";

    /// <summary>
    /// Bildirim gönderim süresi (gün); en erken planlanabilir tarih bu değerin bir gün sonrasıdır.
    /// </summary>
    public int MinimumNotificationLeadDays
    {
        get => minimumNotificationLeadDays;
        set
        {
            // Changing the lead days moves the earliest date, so the hint is re-announced and the
            // current date is checked again.
            if (SetProperty(ref minimumNotificationLeadDays, value))
            {
                OnPropertyChanged(nameof(MinimumDateHint));
                Revalidate();
            }
        }
    }

    public string Title
    {
        get => title;
        set
        {
            if (SetProperty(ref title, value))
            {
                Revalidate();
            }
        }
    }

    public string? Description
    {
        get => description;
        // Description is optional and is not validated.
        set => SetProperty(ref description, value);
    }

    public DateTime? ScheduledDate
    {
        get => scheduledDate;
        set
        {
            if (SetProperty(ref scheduledDate, value))
            {
                Revalidate();
            }
        }
    }

    public string MinimumDateHint
    {
        get
        {
            // For example, with lead days 3 the hint reads "bugünden 4 gün sonrası".
            return $"En erken planlanabilir tarih: bugünden {MinimumNotificationLeadDays + 1} gün sonrası (bildirim gönderim süresi + 1 gün).";
        }
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        private set
        {
            if (SetProperty(ref validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
                // IsValid has no field of its own, so it is raised here with every message change.
                OnPropertyChanged(nameof(IsValid));
            }
        }
    }

    /// <summary>
    /// Every message Revalidate writes is non-empty, so only null counts as valid in practice.
    /// </summary>
    public bool HasValidationMessage => !string.IsNullOrEmpty(ValidationMessage);

    public bool IsValid => !HasValidationMessage;

    private void Revalidate()
    {
        // Checks run in the order title, date present, date far enough ahead, and the first
        // failure sets the message.
        if (string.IsNullOrWhiteSpace(Title))
        {
            ValidationMessage = "Bir başlık girin.";
            return;
        }

        if (ScheduledDate is null)
        {
            ValidationMessage = "Bir planlanan bakım tarihi seçin.";
            return;
        }

        // Planlanan tarih, minimum bildirim süresinden sonra olmalı.
        var earliestAcceptable = DateTime.Today.AddDays(MinimumNotificationLeadDays + 1);
        // Both sides are midnight values because of .Date and DateTime.Today. If today is the 10th
        // with lead days 3, the earliest date is the 14th: the 13th is rejected and the 14th
        // passes.
        if (ScheduledDate.Value.Date < earliestAcceptable)
        {
            ValidationMessage = $"Planlanan tarih en az {MinimumNotificationLeadDays + 1} gün sonrası olmalı (bildirim gönderim süresi + 1 gün).";
            return;
        }

        ValidationMessage = null;
    }

    /// <summary>
    /// This requires a non-null ScheduledDate, which a valid form guarantees; calling it on an
    /// empty form throws. The picked wall-clock time is paired with the local zone's offset for
    /// that date. For example, midnight at +03:00 denotes 21:00 UTC on the previous day.
    /// </summary>
    public DateTimeOffset ToScheduledAtUtc()
    {
        var local = ScheduledDate!.Value;
        var offset = TimeZoneInfo.Local.GetUtcOffset(local);
        return new DateTimeOffset(local, offset);
    }
}
