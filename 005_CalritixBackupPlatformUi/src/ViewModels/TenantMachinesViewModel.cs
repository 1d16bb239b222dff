/*
 * Lists every tenant's machines, lets the user search them, change a machine's active state,
 * delete a machine, and export the visible rows to CSV. RefreshAsync loads the full list from the
 * directory service into a private cache, and ApplyFilter copies the matching rows into the bound
 * Machines collection. Status changes and deletions first ask for confirmation in a modal dialog
 * built by a factory, then call the service and reload. Command availability follows the
 * selection, the search text and the row count, so the setters and ApplyFilter re-raise
 * CanExecuteChanged whenever those change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.TenantMachines;
using Calritix.Platform.Common.Mvvm;
using Microsoft.Win32;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Tüm kiracıların makinelerinin dökümü: aktif/pasif durumu, kiracı, donanım imzası.
/// </summary>
public sealed class TenantMachinesViewModel : ViewModelBase
{
    /// <summary>
    /// Holds the full list from the last successful load; Machines is only the filtered projection
    /// that ApplyFilter rebuilds from it.
    /// </summary>
    private readonly List<TenantMachineRow> allMachines = [];
    private readonly ITenantMachineDirectoryService machineDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly Func<TenantMachineSuspendDialog> machineSuspendDialogFactory;
    private readonly Func<TenantMachineDeleteDialog> machineDeleteDialogFactory;
    private readonly WindowThemeManager themeManager;
    private bool hasItems;
    private TenantMachineRow? selectedMachine;
    private string statusMessage = "Makineler henüz yüklenmedi.";
    private string searchText = string.Empty;

    public TenantMachinesViewModel(
        ITenantMachineDirectoryService machineDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<TenantMachineSuspendDialog> machineSuspendDialogFactory,
        Func<TenantMachineDeleteDialog> machineDeleteDialogFactory,
        WindowThemeManager themeManager)
    {
        this.machineDirectoryService = machineDirectoryService;
        this.sessionStore = sessionStore;
        this.machineSuspendDialogFactory = machineSuspendDialogFactory;
        this.machineDeleteDialogFactory = machineDeleteDialogFactory;
        this.themeManager = themeManager;
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // Activate is enabled only for a selected inactive machine and Deactivate only for a
        // selected active one, which is why the SelectedMachine setter re-raises both.
        ActivateCommand = new AsyncRelayCommand(
            ct => ChangeStatusAsync(targetIsActive: true, ct),
            () => this.SelectedMachine is { IsActive: false });
        DeactivateCommand = new AsyncRelayCommand(
            ct => ChangeStatusAsync(targetIsActive: false, ct),
            () => this.SelectedMachine is { IsActive: true });
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => this.SelectedMachine is not null);
        // Search and export availability depend on state that changes elsewhere, so the SearchText
        // setter and ApplyFilter raise their CanExecuteChanged.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(this.SearchText));
        ExportCommand = new RelayCommand(Export, () => this.Machines.Count > 0);
    }

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand ActivateCommand { get; }

    public AsyncRelayCommand DeactivateCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public RelayCommand SearchCommand { get; }

    public RelayCommand ExportCommand { get; }

    public string SearchText
    {
        get => this.searchText;
        set
        {
            if (SetProperty(ref this.searchText, value))
            {
                this.SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public ObservableCollection<TenantMachineRow> Machines { get; } = [];

    public TenantMachineRow? SelectedMachine
    {
        get => this.selectedMachine;
        set
        {
            if (SetProperty(ref this.selectedMachine, value))
            {
                this.ActivateCommand.RaiseCanExecuteChanged();
                this.DeactivateCommand.RaiseCanExecuteChanged();
                this.DeleteCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool HasItems
    {
        get => this.hasItems;
        private set => SetProperty(ref this.hasItems, value);
    }

    public string StatusMessage
    {
        get => this.statusMessage;
        private set => SetProperty(ref this.statusMessage, value);
    }

    /// <summary>Makine listesini en güncel haliyle yükler; mevcut filtreyi korur.</summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        this.StatusMessage = "Makineler yükleniyor...";

        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which the bound collection and
            // property notifications below need.
            IReadOnlyList<TenantMachineRow> machines = await this.machineDirectoryService
                .ListAsync(cancellationToken)
                .ConfigureAwait(true);

            // The cache is replaced only after a successful load; on InvalidOperationException the
            // previous rows stay and only the status shows the error.
            this.allMachines.Clear();
            this.allMachines.AddRange(machines);
            this.ApplyFilter();
        }
        catch (InvalidOperationException exception)
        {
            this.StatusMessage = exception.Message;
        }
    }

    private void ApplyFilter()
    {
        // Reads the current SearchText, so a refresh keeps any search already applied; a null or
        // blank term shows every machine, otherwise any case-insensitive substring match on name,
        // fingerprint, tenant, responsible person or id keeps a row.
        string? term = this.SearchText?.Trim();
        IEnumerable<TenantMachineRow> filtered = this.allMachines;

        if (!string.IsNullOrWhiteSpace(term))
        {
            filtered = this.allMachines.Where(machine =>
                machine.MachineName.Contains(term, StringComparison.OrdinalIgnoreCase)
                || machine.Fingerprint.Contains(term, StringComparison.OrdinalIgnoreCase)
                || machine.TenantTitle.Contains(term, StringComparison.OrdinalIgnoreCase)
                || (machine.ResponsiblePersonName?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                || machine.MachineId.Contains(term, StringComparison.OrdinalIgnoreCase));
        }

        // Selection is restored by MachineId rather than by reference because a reload brings new
        // row objects; if that machine is filtered out, SelectedMachine becomes null and the
        // setter updates the command states.
        string? previouslySelectedId = this.SelectedMachine?.MachineId;

        this.Machines.Clear();
        foreach (TenantMachineRow machine in filtered)
        {
            this.Machines.Add(machine);
        }

        this.SelectedMachine = this.Machines.FirstOrDefault(machine => machine.MachineId == previouslySelectedId);
        // HasItems follows the unfiltered list, so it stays true when a search matches nothing.
        // Example: 10 loaded and 3 matching gives "3 / 10 makine (filtrelendi)."; 10 matching
        // gives "10 makine.".
        this.HasItems = this.allMachines.Count > 0;
        this.StatusMessage = this.allMachines.Count == 0
            ? "Henüz makine yok."
            : this.Machines.Count == this.allMachines.Count
                ? $"{this.allMachines.Count} makine."
                : $"{this.Machines.Count} / {this.allMachines.Count} makine (filtrelendi).";

        this.ExportCommand.RaiseCanExecuteChanged();
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        // The command's CanExecute already requires a selection; this guard covers a direct call
        // and leaves the service untouched.
        if (this.SelectedMachine is null)
        {
            return;
        }

        // Captures the row so later steps keep using the same machine even if SelectedMachine
        // changes while the dialog or the call is pending.
        TenantMachineRow machine = this.SelectedMachine;

        if (machine.IsActive == targetIsActive)
        {
            this.StatusMessage = targetIsActive ? "Bu makine zaten aktif." : "Bu makine zaten pasif.";
            return;
        }

        // A new dialog comes from the factory on each use; it is themed and owned by the main
        // window, if there is one, before being shown modally.
        TenantMachineSuspendDialog dialog = this.machineSuspendDialogFactory();
        this.themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        // The reason and note are read from the dialog's view model after it closes; any result
        // other than true, including simply closing it, cancels.
        var viewModel = (TenantMachineSuspendViewModel)dialog.DataContext;
        viewModel.MachineName = machine.MachineName;
        viewModel.TargetIsActive = targetIsActive;

        bool? confirmed = dialog.ShowDialog();
        if (confirmed != true)
        {
            this.StatusMessage = "İşlem iptal edildi.";
            return;
        }

        try
        {
            this.StatusMessage = targetIsActive ? "Makine aktif yapılıyor..." : "Makine pasif yapılıyor...";

            // On success the list is reloaded, so the row's new state comes from the service
            // rather than from a local edit.
            await this.machineDirectoryService.ChangeStatusAsync(
                Guid.Parse(machine.MachineId),
                targetIsActive,
                viewModel.SelectedReason.Value,
                viewModel.Note,
                this.CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);

            this.StatusMessage = targetIsActive ? "Makine aktif yapıldı." : "Makine pasif yapıldı.";
            // RefreshAsync replaces the success message with its loading text and then the row
            // count.
            await this.RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            this.StatusMessage = exception.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (this.SelectedMachine is null)
        {
            return;
        }

        TenantMachineRow machine = this.SelectedMachine;

        // Follows the same sequence as a status change: new themed dialog, modal confirmation,
        // service call, then reload.
        TenantMachineDeleteDialog dialog = this.machineDeleteDialogFactory();
        this.themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var viewModel = (TenantMachineDeleteViewModel)dialog.DataContext;
        viewModel.MachineName = machine.MachineName;

        bool? confirmed = dialog.ShowDialog();
        if (confirmed != true)
        {
            this.StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            this.StatusMessage = "Makine siliniyor...";

            await this.machineDirectoryService
                .DeleteAsync(Guid.Parse(machine.MachineId), this.CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);

            this.StatusMessage = "Makine silindi.";
            await this.RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            this.StatusMessage = exception.Message;
        }
    }

    private void Export()
    {
        // Only the rows in Machines are exported, so an active search limits the file to the
        // matching machines.
        if (this.Machines.Count == 0)
        {
            return;
        }

        // The suggested file name carries the current local date in yyyy-MM-dd form.
        var dialog = new SaveFileDialog
        {
            Title = "Makineleri Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"kiraci-makineleri-{DateTimeOffset.Now:yyyy-MM-dd}.csv",
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Overwrites the chosen file as UTF-8 with a semicolon-separated header and one line
            // per visible row in display order; missing responsible person fields are written
            // empty.
            using var writer = new StreamWriter(dialog.FileName, append: false, System.Text.Encoding.UTF8);
            writer.WriteLine("Durum;Kiraci;MakineAdi;ParmakIzi;SorumluKisi;SorumluIletisim;MakineId");

            foreach (TenantMachineRow machine in this.Machines)
            {
                writer.WriteLine(
                    $"{CsvField(machine.StatusText)};{CsvField(machine.TenantTitle)};{CsvField(machine.MachineName)};{CsvField(machine.Fingerprint)};{CsvField(machine.ResponsiblePersonName ?? string.Empty)};{CsvField(machine.ResponsiblePersonContact ?? string.Empty)};{CsvField(machine.MachineId)}");
            }

            this.StatusMessage = $"{this.Machines.Count} makine dışa aktarıldı.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            this.StatusMessage = "Dışa aktarma başarısız: " + exception.Message;
        }
    }

    private static string CsvField(string value)
    {
        // Quotes a field containing the separator, a double quote or a newline and doubles inner
        // quotes: a;b becomes "a;b", and say "hi" becomes "say ""hi""". Other values pass through
        // unchanged.
        if (value.Contains(';') || value.Contains('"') || value.Contains('\n'))
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        return value;
    }

    private Guid CurrentPlatformUserId()
    {
        // The acting user id comes from the current session, or Guid.Empty when no session is
        // present.
        return this.sessionStore.Current?.UserId ?? Guid.Empty;
    }
}
