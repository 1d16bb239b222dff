/*
 * Backs the mark-paid confirmation by showing the amount and turning the chosen storage server
 * into an ID and a clear flag. Amount and Currency raise no change notification, so set them
 * before HeaderText is read.
 */
using System;
using System.Collections.Generic;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class PaymentMarkPaidViewModel : ViewModelBase
{
    public static readonly StorageServerOption UnassignedOption = new(Guid.Empty, "— Atanmamış —");

    // Marker for "the tenant already HAS a StorageServerId, but its name
    // couldn't be resolved"; selecting it leaves the assignment unchanged.
    public static readonly StorageServerOption UnresolvedOption = new(new Guid("11111111-1111-1111-1111-111111111111"), "— Mevcut atama doğrulanamadı (değiştirilmeyecek) —");

    public decimal Amount { get; set; }

    public string Currency { get; set; } = string.Empty;

    public string HeaderText => $"{Amount:N2} {Currency} tutarındaki ödemeyi 'Ödendi' işaretlemek üzeresiniz";

    /// <summary>
    /// The default list holds only the unassigned choice, which matches the initial selection.
    /// </summary>
    private IReadOnlyList<StorageServerOption> storageServerOptions = [UnassignedOption];
    public IReadOnlyList<StorageServerOption> StorageServerOptions { get => storageServerOptions; set => SetProperty(ref storageServerOptions, value); }

    private StorageServerOption selectedStorageServer = UnassignedOption;
    public StorageServerOption SelectedStorageServer
    {
        get => selectedStorageServer;
        set => SetProperty(ref selectedStorageServer, value);
    }

    /// <summary>
    /// There are three cases. UnassignedOption gives null with clear true. UnresolvedOption gives
    /// null with clear false. Any other option gives its own ID with clear false.
    /// </summary>
    public Guid? SelectedStorageServerId => SelectedStorageServer.StorageServerId is var id && id != Guid.Empty && id != UnresolvedOption.StorageServerId ? id : null;

    public bool ClearStorageServerAssignment => SelectedStorageServer.StorageServerId == Guid.Empty;
}
