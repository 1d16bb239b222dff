/*
 * Holds the new end date for renewing a subscription, defaulting to one year after the day the
 * view model is created. Validate checks the date, and ToNewEndDateOffset converts it for saving.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class SubscriptionRenewViewModel : ViewModelBase
{
    private DateTime? newEndDate = DateTime.Today.AddYears(1);
    private string? validationMessage;

    public string TenantTitle { get; set; } = string.Empty;

    public string ProductName { get; set; } = string.Empty;

    public string HeaderText => $"'{TenantTitle} - {ProductName}' aboneliğini yenilemek üzeresiniz";

    public DateTime? NewEndDate
    {
        get => newEndDate;
        set => SetProperty(ref newEndDate, value);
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
        if (NewEndDate == null)
        {
            ValidationMessage = "Yeni bitiş tarihi zorunludur.";
            return false;
        }

        // Compares calendar dates, so today is accepted and only earlier days fail.
        if (NewEndDate.Value.Date < DateTime.Today)
        {
            ValidationMessage = "Yeni bitiş tarihi geçmişte olamaz.";
            return false;
        }

        ValidationMessage = null;
        return true;
    }

    /// <summary>
    /// Uses the local offset for that date and dereferences NewEndDate with !, so call it only
    /// after Validate succeeds.
    /// </summary>
    public DateTimeOffset ToNewEndDateOffset() =>
        new(NewEndDate!.Value, TimeZoneInfo.Local.GetUtcOffset(NewEndDate.Value));
}
