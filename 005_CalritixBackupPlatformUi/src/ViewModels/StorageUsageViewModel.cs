/*
 * Loads a read-only list of storage usage rows from the storage usage service into a bound
 * collection, with HasItems and a status text that follow the last successful load. RefreshAsync
 * is the only load path and is also what RefreshCommand runs. The constructor does not load, so
 * the page starts empty with the not-loaded message.
 */
using System.Collections.ObjectModel;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Salt okunur depolama kullanımı sayfası: kiracı/uygulama bazında senkronizasyon ve yedekleme
/// kullanımını listeler.
/// </summary>
public sealed class StorageUsageViewModel : ViewModelBase
{
    private readonly IStorageUsageService storageUsageService;

    private bool hasItems;
    private string statusMessage = "Depolama kullanımı henüz yüklenmedi.";

    public StorageUsageViewModel(IStorageUsageService storageUsageService)
    {
        this.storageUsageService = storageUsageService;
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
    }

    public ObservableCollection<StorageUsageRow> Rows { get; } = [];

    public AsyncRelayCommand RefreshCommand { get; }

    public bool HasItems
    {
        get => hasItems;
        private set => SetProperty(ref hasItems, value);
    }

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Depolama kullanımı yükleniyor...";
        try
        {
            // The rows are replaced only after a successful load, so a failure keeps the previous
            // list on screen.
            var rows = await storageUsageService.ListAsync(cancellationToken).ConfigureAwait(true);
            Rows.Clear();
            foreach (var row in rows)
            {
                Rows.Add(row);
            }

            // For example, 2 rows give the text 2 kayıt., and an empty result sets HasItems to
            // false.
            HasItems = Rows.Count > 0;
            StatusMessage = HasItems ? $"{Rows.Count} kayıt." : "Henüz depolama kullanımı kaydı yok.";
        }
        catch (InvalidOperationException error)
        {
            // Only InvalidOperationException becomes status text. HasItems and the rows keep their
            // previous values.
            StatusMessage = error.Message;
        }
    }
}
