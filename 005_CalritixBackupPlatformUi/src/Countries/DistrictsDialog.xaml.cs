/*
 * Hosts the district list. It registers itself as the view model's HostWindow so that child
 * dialogs get it as their owner. It reloads the list each time the window loads, and closing sets
 * DialogResult to true.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// İlçe listesi dialog'u; açıldığında liste yenilenir.
/// </summary>
public partial class DistrictsDialog : ChromelessWindow
{
    private readonly DistrictsViewModel viewModel;

    public DistrictsDialog(DistrictsViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        viewModel.HostWindow = this;

        Loaded += async (_, _) => await viewModel.RefreshAsync().ConfigureAwait(true);
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
