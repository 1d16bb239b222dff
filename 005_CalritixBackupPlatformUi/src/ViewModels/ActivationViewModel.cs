/*
 * Lists pending activation requests from IActivationRequestService and lets an operator approve,
 * reject, delete, import an offline request file or import a one-time-code verification file. Each
 * command follows the same steps: check the selection or pick a file, ask for confirmation or show
 * a dialog, call the service, set StatusMessage, then reload the list with RefreshAsync. After
 * approve, reject, delete and the two imports, RefreshAsync is called with updateStatusMessage
 * false so the result message written just before stays visible. The selected row is shared state:
 * changing it re-evaluates which commands are enabled and flips the HasSelection/NoSelection pair
 * that drives the detail area.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Calritix.Platform.Common.Mvvm;
using Calritix.Backup.Platform.Ui.Activation;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using ApprovalDialog = Calritix.Backup.Platform.Ui.Activation.ApproveActivationRequestDialog;
using ImportPreviewDialog = Calritix.Backup.Platform.Ui.Activation.ActivationImportPreviewDialog;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class ActivationViewModel : ViewModelBase
{
    private readonly IActivationRequestService _activationRequestService;
    /// <summary>
    /// The factories are invoked once per command run, so each approval or preview gets a new
    /// window; a WPF window that has been closed cannot be shown again.
    /// </summary>
    private readonly Func<ApprovalDialog> _approveDialogFactory;
    private readonly Func<ImportPreviewDialog> _importPreviewDialogFactory;
    private readonly WindowThemeManager _themeManager;

    private bool _hasItems;
    private Calritix.Backup.Platform.Ui.Models.ActivationRequestRow? _selectedRequest;
    /// <summary>
    /// The constructor loads nothing, so this text and an empty list remain until RefreshAsync is
    /// first called.
    /// </summary>
    private string _statusMessage = "Bekleyen talepler henüz yüklenmedi.";

    /// <summary>
    /// The collection is cleared and refilled in place rather than replaced, so bindings keep
    /// observing the same instance.
    /// </summary>
    public ObservableCollection<Calritix.Backup.Platform.Ui.Models.ActivationRequestRow> PendingRequests { get; } = new();

    public ActivationViewModel(
        IActivationRequestService activationRequestService,
        Func<ApprovalDialog> approveDialogFactory,
        Func<ImportPreviewDialog> importPreviewDialogFactory,
        WindowThemeManager themeManager)
    {
        _activationRequestService = activationRequestService;
        _approveDialogFactory = approveDialogFactory;
        _importPreviewDialogFactory = importPreviewDialogFactory;
        _themeManager = themeManager;

        // Only the token is forwarded, so the refresh command always runs with updateStatusMessage
        // left at its default of true.
        RefreshCommand = new AsyncRelayCommand(ct => RefreshAsync(ct));
        // Approval is allowed only for rows whose Status is exactly "Requested" or
        // "PendingApproval"; any other status, or no selection, disables it.
        ApproveCommand = new AsyncRelayCommand(
            ApproveAsync,
            () => SelectedRequest?.Status is "Requested" or "PendingApproval");
        RejectCommand = new AsyncRelayCommand(
            RejectAsync,
            () => SelectedRequest is not null);
        ImportCommand = new AsyncRelayCommand(ImportOfflineRequestAsync);
        // OTP import is enabled only while the selected row's Status is "AwaitingClientOtp", even
        // though the imported file names its own RequestId.
        ImportOtpVerificationCommand = new AsyncRelayCommand(
            ImportOtpVerificationAsync,
            () => SelectedRequest?.Status == "AwaitingClientOtp");
        DeleteCommand = new AsyncRelayCommand(
            DeleteAsync,
            () => SelectedRequest is not null);
    }

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand ApproveCommand { get; }

    public AsyncRelayCommand RejectCommand { get; }

    public AsyncRelayCommand ImportCommand { get; }

    public AsyncRelayCommand ImportOtpVerificationCommand { get; }

    /// <summary>
    /// Seçili aktivasyon talebini kalıcı olarak silme komutu.
    /// </summary>
    public AsyncRelayCommand DeleteCommand { get; }

    public Calritix.Backup.Platform.Ui.Models.ActivationRequestRow? SelectedRequest
    {
        get => _selectedRequest;
        set
        {
            // The follow-up notifications run only when SetProperty reports a change, so assigning
            // the same row again re-raises nothing.
            if (SetProperty(ref _selectedRequest, value))
            {
                ApproveCommand.RaiseCanExecuteChanged();
                RejectCommand.RaiseCanExecuteChanged();
                ImportOtpVerificationCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                // Seçim yokken detay alanı boş gri bir alan bırakmasın; seçim
                // olduğunda detay görünür.
                OnPropertyChanged(nameof(HasSelection));
                OnPropertyChanged(nameof(NoSelection));
            }
        }
    }

    /// <summary>
    /// Bir aktivasyon talebi seçiliyken detay alanı görünür olur; seçim yokken
    /// (bilerek ya da kalıcı silme sonrası boş kalınca) gizlenir.
    /// </summary>
    public bool HasSelection => SelectedRequest is not null;

    public bool NoSelection => SelectedRequest is null;

    /// <summary>
    /// Recomputed only at the end of a successful RefreshAsync; a failed load leaves the previous
    /// value.
    /// </summary>
    public bool HasItems
    {
        get => _hasItems;
        private set => SetProperty(ref _hasItems, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Replaces the whole list with the service result and tries to keep the current selection;
    /// callers that have just written a result message pass false so it is not replaced by the
    /// count text.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default, bool updateStatusMessage = true)
    {
        if (updateStatusMessage)
        {
            StatusMessage = "Bekleyen talepler yükleniyor...";
        }

        try
        {
            var items = await _activationRequestService.ListPendingAsync(cancellationToken).ConfigureAwait(true);

            // The id is captured before Clear because the rows are swapped for those returned by
            // the service, so the selection must be found again by RequestId rather than by
            // reference.
            var selectedRequestId = SelectedRequest?.RequestId;
            PendingRequests.Clear();
            foreach (var item in items)
            {
                PendingRequests.Add(item);
            }

            // Example: with request A selected, if the reloaded list no longer contains A the
            // lookup returns null, which clears the selection, hides the detail area and disables
            // the selection-based commands.
            SelectedRequest = selectedRequestId is null
                ? null
                : PendingRequests.FirstOrDefault(r => r.RequestId == selectedRequestId);

            HasItems = PendingRequests.Count > 0;
            if (updateStatusMessage)
            {
                StatusMessage = HasItems
                    ? $"{PendingRequests.Count} bekleyen talep."
                    : "Bekleyen talep yok.";
            }
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Opens the approval dialog, and only if the user confirms sends the note typed there to the
    /// service for the selected request.
    /// </summary>
    private async Task ApproveAsync(CancellationToken cancellationToken)
    {
        if (SelectedRequest is null)
        {
            return;
        }

        ApprovalDialog dialog = _approveDialogFactory();
        _themeManager.ApplyCurrent(dialog);
        // When there is no current Application the owner is left null and the dialog opens
        // unowned.
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var result = dialog.ShowDialog();
        // ShowDialog returns a nullable bool, so both false and null are treated as cancellation.
        if (result != true)
        {
            StatusMessage = "Onay iptal edildi.";
            return;
        }

        // The note is read through the dialog's DataContext, so the dialog built by the factory
        // must carry an ApproveActivationRequestViewModel.
        var dialogViewModel = (Activation.ApproveActivationRequestViewModel)dialog.DataContext;
        try
        {
            StatusMessage = "Onaylanıyor, doğrulama kodu müşteriye gönderiliyor...";
            await _activationRequestService.ApproveAsync(
                SelectedRequest.RequestId,
                dialogViewModel.Note,
                cancellationToken).ConfigureAwait(true);

            StatusMessage = "Talep onaylandı, doğrulama kodu müşteriye gönderildi.";
            // Başarı mesajı refresh sonrası "Bekleyen talep yok." ile örtülmesin diye
            // bu akışta durum mesajı refresh'te ezilmez.
            await RefreshAsync(cancellationToken, updateStatusMessage: false).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task RejectAsync(CancellationToken cancellationToken)
    {
        if (SelectedRequest is null)
        {
            return;
        }

        try
        {
            // Rejection is sent with a null second argument; this command never asks the user for
            // any text.
            await _activationRequestService.RejectAsync(SelectedRequest.RequestId, null, cancellationToken).ConfigureAwait(true);
            StatusMessage = "Talep reddedildi.";
            // Başarı mesajı refresh sonrası "Bekleyen talep yok." ile örtülmesin diye
            // bu akışta durum mesajı refresh'te ezilmez.
            await RefreshAsync(cancellationToken, updateStatusMessage: false).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedRequest is null)
        {
            return;
        }

        // Any answer other than Yes returns before the service is called.
        var confirm = Calritix.Platform.MessageBox.Ui.AppMessageBox.Show(
            $"{SelectedRequest.CompanyName} için bu aktivasyon talebi KALICI olarak silinsin mi? Bu işlem geri alınamaz.",
            "Chrono Backup - Aktivasyon",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);
        if (confirm != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            await _activationRequestService.DeleteAsync(SelectedRequest.RequestId, cancellationToken).ConfigureAwait(true);
            StatusMessage = "Talep silindi.";
            // The selection is cleared before refreshing, so RefreshAsync captures a null id and
            // does not try to reselect the deleted row.
            SelectedRequest = null;
            // Başarı mesajı refresh sonrası "Bekleyen talep yok." ile örtülmesin diye
            // bu akışta durum mesajı refresh'te ezilmez.
            await RefreshAsync(cancellationToken, updateStatusMessage: false).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    // Çevrimdışı ortamda üretilen talep dosyası seçilip önizlendikten sonra talebe dönüştürülür.
    private async Task ImportOfflineRequestAsync(CancellationToken cancellationToken)
    {
        // Lets the user pick a request file produced offline; cancelling the picker returns
        // without changing the status.
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Talebi İçe Aktar",
            Filter = "JSON dosyası (*.json)|*.json"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        ActivationRequestOfflineSubmission? submission;
        try
        {
            var json = await File.ReadAllTextAsync(dialog.FileName, cancellationToken).ConfigureAwait(true);
            // A file containing only the JSON literal null deserializes to null, which the
            // validation below reports as a missing ProductCode.
            submission = System.Text.Json.JsonSerializer.Deserialize<ActivationRequestOfflineSubmission>(json, ImportJsonOptions);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            StatusMessage = $"Dosya okunamadı: {ex.Message}";
            return;
        }

        // Computed with a null-conditional before the null check, so a null submission simply
        // counts as having no key.
        var hasActivationKey = !string.IsNullOrWhiteSpace(submission?.ActivationKey);
        if (submission is null || string.IsNullOrWhiteSpace(submission.ProductCode))
        {
            StatusMessage = $"Dosyada {nameof(ActivationRequestOfflineSubmission.ProductCode)} alanı eksik ya da geçersiz.";
            return;
        }

        // Aktivasyon Anahtarı verildiyse CompanyName/ContactEmail boş olabilir;
        // anahtar yoksa bu alanlar zorunludur.
        if (!hasActivationKey && (string.IsNullOrWhiteSpace(submission.CompanyName) || string.IsNullOrWhiteSpace(submission.ContactEmail)))
        {
            StatusMessage = $"Dosyada {nameof(ActivationRequestOfflineSubmission.CompanyName)}/{nameof(ActivationRequestOfflineSubmission.ContactEmail)} alanları eksik ya da geçersiz (Aktivasyon Anahtarı yoksa bu alanlar zorunlu).";
            return;
        }

        var previewDialog = _importPreviewDialogFactory();
        _themeManager.ApplyCurrent(previewDialog);
        previewDialog.Owner = System.Windows.Application.Current?.MainWindow;
        // Initialize must run before ShowDialog so the preview shows the parsed submission when
        // the window opens.
        var previewViewModel = (Activation.ActivationImportPreviewViewModel)previewDialog.DataContext;
        previewViewModel.Initialize(submission);

        var result = previewDialog.ShowDialog();
        if (result != true)
        {
            StatusMessage = "İçe aktarma iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Talep içe aktarılıyor...";
            var importResult = await _activationRequestService.ImportOfflineRequestAsync(submission, cancellationToken).ConfigureAwait(true);
            // The checks run in a fixed order: a produced document wins, then a required user OTP,
            // then a required subscription choice, then a bare TenantId meaning instant approval
            // without a document, and finally the pending-for-admin text with the returned Status.
            StatusMessage = importResult is { ActivationDocumentId: not null }
                ? $"Talep içe aktarıldı ve self-servis olarak ANINDA onaylandı, aktivasyon belgesi üretildi (Kiracı: {importResult.TenantId})."
                : importResult is { RequiresUserOtp: true }
                    ? $"Talep içe aktarıldı - bu kiracı için YENİ bir kullanıcı/makine olduğundan kullanıcının kendi e-postasına doğrulama kodu (OTP) gönderildi (Talep: {importResult.RequestId}). Kullanıcı kodu doğrulayana kadar HİÇBİR aktivasyon belgesi üretilmedi/gönderilmedi."
                    : importResult is { RequiresSubscriptionSelection: true }
                        ? $"Talep içe aktarıldı - bu kiracı için önce abonelik seçimi/satın alımı yapılması gerekiyor (Kiracı: {importResult.TenantId}). Henüz hiçbir kayıt açılmadı."
                        : importResult?.TenantId is not null
                            ? $"Talep içe aktarıldı ve self-servis olarak ANINDA onaylandı (Kiracı: {importResult.TenantId})."
                            : $"Talep içe aktarıldı, admin onayı bekliyor (Durum: {importResult!.Status}).";
            // The list is reloaded even after an instant approval, keeping the message chosen
            // above.
            await RefreshAsync(cancellationToken, updateStatusMessage: false).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task ImportOtpVerificationAsync(CancellationToken cancellationToken)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Doğrulama Kodunu İçe Aktar",
            Filter = "JSON dosyası (*.json)|*.json"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        OtpVerificationImportFile? file;
        try
        {
            var json = await File.ReadAllTextAsync(dialog.FileName, cancellationToken).ConfigureAwait(true);
            file = System.Text.Json.JsonSerializer.Deserialize<OtpVerificationImportFile>(json, ImportJsonOptions);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            StatusMessage = $"Dosya okunamadı: {ex.Message}";
            return;
        }

        // A missing RequestId deserializes to Guid.Empty and a missing Code to null, so both cases
        // land here.
        if (file is null || file.RequestId == Guid.Empty || string.IsNullOrWhiteSpace(file.Code))
        {
            StatusMessage = "Dosyada RequestId/Code alanları eksik ya da geçersiz.";
            return;
        }

        try
        {
            StatusMessage = "Doğrulama kodu içe aktarılıyor...";
            // The code is trimmed, so spaces or a line break around it in the file do not cause a
            // mismatch.
            var importResult = await _activationRequestService
                .ImportOtpVerificationAsync(file.RequestId, file.Code.Trim(), cancellationToken)
                .ConfigureAwait(true);
            // Only a non-null ActivationDocumentId is reported as completed; every other outcome
            // just shows the returned Status.
            StatusMessage = importResult.ActivationDocumentId is not null
                ? $"Doğrulama başarılı, aktivasyon tamamlandı ve aktivasyon belgesi üretildi (Kiracı: {importResult.TenantId})."
                : $"Doğrulama işlendi (Durum: {importResult.Status}).";
            await RefreshAsync(cancellationToken, updateStatusMessage: false).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Shared by both imports; the Web defaults match property names case-insensitively and use
    /// camelCase naming, so keys such as requestId or productCode bind.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions ImportJsonOptions = new(System.Text.Json.JsonSerializerDefaults.Web);

    /// <summary>
    /// The positional parameters are filled from the JSON keys RequestId and Code by the options
    /// above.
    /// </summary>
    private sealed record OtpVerificationImportFile(Guid RequestId, string Code);
}
