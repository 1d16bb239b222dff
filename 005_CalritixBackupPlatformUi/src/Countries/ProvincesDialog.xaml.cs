/*
 * Hosts the provinces list window. It binds the injected view model, registers itself as that
 * model's HostWindow for child dialogs, and loads the list once the window has loaded.
 */
using System.Windows;
using Calritix.Backup.Platform.Ui.Shell;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Countries;

public partial class ProvincesDialog : ChromelessWindow
{
    private readonly ProvincesViewModel viewModel;

    public ProvincesDialog(ProvincesViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        viewModel.HostWindow = this;

        // ConfigureAwait(true) keeps the continuation on the UI thread, where the bound collection
        // is changed.
        Loaded += async (_, _) => await viewModel.RefreshAsync().ConfigureAwait(true);
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes a window that was opened with ShowDialog.
        DialogResult = true;
    }
}
