using System.Windows;

namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// "Katalog Düzenle" penceresi: müşteri kataloğunu <see cref="CatalogEditorViewModel"/> üzerinden
/// gösterir; satır-içi "Kaldır" düğmesi (<see cref="OnDeleteRowClick"/>) ve kapatma düğmesi içerir.
/// </summary>
public partial class CatalogEditorWindow : Window
{
    private readonly CatalogEditorViewModel viewModel;

    public CatalogEditorWindow(CatalogEditorViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// Satır-içi "Kaldır" düğmesi: düğmenin DataContext'i olan katalog satırını listeden çıkarır.
    /// </summary>
    private void OnDeleteRowClick(object sender, RoutedEventArgs e)
    {
        // The Remove button sits inside a row template, so its DataContext is that row's catalog
        // entry; other senders are ignored.
        if (sender is FrameworkElement fe && fe.DataContext is LegacyCustomerCatalogEntry entry)
        {
            viewModel.Entries.Remove(entry);
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
