using System.Collections.ObjectModel;
using System.Linq;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// "Katalog Düzenle" penceresinin view model'i: müşteri kataloğunu bir <see cref="ObservableCollection{T}"/>'a
/// doldurur ve Kaydet'te geçerli satırları <see cref="LegacyCustomerCatalog.Save"/> ile yazar.
/// </summary>
public sealed class CatalogEditorViewModel : ViewModelBase
{
    private string statusMessage = string.Empty;

    public CatalogEditorViewModel()
    {
        // The catalog is read from disk once when the view model is created; edits live only in
        // this collection until Save runs.
        Entries = new ObservableCollection<LegacyCustomerCatalogEntry>(LegacyCustomerCatalog.Load());
        SaveCommand = new RelayCommand(Save);
    }

    /// <summary>Düzenlemedeki katalog satırları — pencerenin ızgarası buna bağlanır.</summary>
    public ObservableCollection<LegacyCustomerCatalogEntry> Entries { get; }

    /// <summary>Düğmenin bağlandığı Kaydet komutu (<see cref="Save"/>).</summary>
    public RelayCommand SaveCommand { get; }

    /// <summary>Ekranda gösterilen son-durum mesajı.</summary>
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    /// <summary>
    /// Katalog bu pencerede kaydedildi mi — ana pencere bunu okuyup uyum önizlemesini yeniden hesaplatır.
    /// </summary>
    public bool Saved { get; private set; }

    /// <summary>
    /// Müşteri adı ve bucket adı dolu olan satırları <see cref="LegacyCustomerCatalog.Save"/>'e yazar,
    /// <see cref="Saved"/>'i işaretler ve kaydedilen satır sayısını dosya yoluyla birlikte bildirir.
    /// </summary>
    private void Save()
    {
        // Rows missing a customer name or bucket name are silently left out of the file, so blank
        // rows added in the grid vanish on save. They stay in Entries until the window closes.
        var validEntries = Entries
            .Where(e => !string.IsNullOrWhiteSpace(e.CustomerName) && !string.IsNullOrWhiteSpace(e.BucketName))
            .ToList();
        LegacyCustomerCatalog.Save(validEntries);
        // Saved stays true after the first save even if later edits are not saved, so the main
        // window refreshes once the editor closes.
        Saved = true;
        StatusMessage = $"{validEntries.Count} kayit kaydedildi ({LegacyCustomerCatalog.GetFilePath()}).";
    }
}
