/*
 * Holds the choices for scheduling a storage migration: subscription, destination server and start
 * date. It keeps one validation message naming the first rule that fails. Setting a selected value
 * reruns Revalidate only when the value actually changes, and replacing an option list never
 * revalidates. IsValid and HasValidationMessage are derived from the message, and its private
 * setter announces both. ToScheduledStartAtUtc throws InvalidOperationException when no date is
 * set, so callers check IsValid first.
 */
using System;
using System.Collections.Generic;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageMigrations;

public sealed class StorageMigrationScheduleViewModel : ViewModelBase
{
    private IReadOnlyList<StorageMigrationSubscriptionOption> subscriptionOptions = Array.Empty<StorageMigrationSubscriptionOption>();
    private StorageMigrationSubscriptionOption? selectedSubscription;
    private IReadOnlyList<StorageServerOption> destinationStorageServerOptions = Array.Empty<StorageServerOption>();
    private StorageServerOption? selectedDestinationStorageServer;
    private DateTime? scheduledDate;
    private string? validationMessage;

    /// <summary>
    /// Runs the checks once so an empty dialog starts invalid and cannot be confirmed.
    /// </summary>
    public StorageMigrationScheduleViewModel()
    {
        Revalidate();
    }

    /// <summary>
    /// Replacing this list leaves SelectedSubscription as it was and does not recheck it.
    /// </summary>
    public IReadOnlyList<StorageMigrationSubscriptionOption> SubscriptionOptions
    {
        get => subscriptionOptions;
        set => SetProperty(ref subscriptionOptions, value);
    }

    public StorageMigrationSubscriptionOption? SelectedSubscription
    {
        get => selectedSubscription;
        set
        {
            if (SetProperty(ref selectedSubscription, value))
            {
                Revalidate();
            }
        }
    }

    public IReadOnlyList<StorageServerOption> DestinationStorageServerOptions
    {
        get => destinationStorageServerOptions;
        set => SetProperty(ref destinationStorageServerOptions, value);
    }

    public StorageServerOption? SelectedDestinationStorageServer
    {
        get => selectedDestinationStorageServer;
        set
        {
            if (SetProperty(ref selectedDestinationStorageServer, value))
            {
                Revalidate();
            }
        }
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

    public string? ValidationMessage
    {
        get => validationMessage;
        private set
        {
            if (SetProperty(ref validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
                OnPropertyChanged(nameof(IsValid));
            }
        }
    }

    /// <summary>
    /// The constructor runs the checks, so a fresh dialog already carries the first failing rule.
    /// </summary>
    public bool HasValidationMessage => !string.IsNullOrEmpty(ValidationMessage);

    public bool IsValid => !HasValidationMessage;

    /// <summary>
    /// Rules run in a fixed order and stop at the first failure. For example, with a subscription
    /// chosen but no server and no date, the message asks for the server.
    /// </summary>
    private void Revalidate()
    {
        if (SelectedSubscription is null)
        {
            ValidationMessage = "Bir abonelik seçin.";
            return;
        }

        if (SelectedDestinationStorageServer is null)
        {
            ValidationMessage = "Bir hedef depolama sunucusu seçin.";
            return;
        }

        // Ids are compared, so any option object for the subscription's current server is
        // rejected.
        if (SelectedDestinationStorageServer.StorageServerId == SelectedSubscription.CurrentStorageServerId)
        {
            ValidationMessage = "Hedef sunucu, aboneliğin şu anki sunucusuyla aynı olamaz.";
            return;
        }

        if (ScheduledDate is null)
        {
            ValidationMessage = "Bir planlanan başlangıç tarihi seçin.";
            return;
        }

        // Clearing the message makes the setter announce IsValid as true.
        ValidationMessage = null;
    }

    public DateTimeOffset ToScheduledStartAtUtc()
    {
        DateTime local = ScheduledDate!.Value;
        // The offset is the local zone's offset on that date, so daylight saving applies. In a
        // zone at UTC+1 in winter and UTC+2 in summer, a July date gets +02:00.
        TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(local);
        // The value keeps the local clock time plus its offset. Its UtcDateTime gives the UTC
        // clock reading.
        return new DateTimeOffset(local, offset);
    }
}
