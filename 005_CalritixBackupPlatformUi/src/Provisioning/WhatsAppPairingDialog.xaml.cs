/*
 * Window that hosts a WhatsApp pairing view model, which is also its data context. The request
 * button awaits the view model's code request, and both closing buttons stop its polling before
 * setting the dialog result.
 */
using System.Windows;

using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Provisioning;

public partial class WhatsAppPairingDialog : ChromelessWindow
{
    private readonly WhatsAppPairingViewModel viewModel;

    public WhatsAppPairingDialog(WhatsAppPairingViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private async void OnRequestCodeClick(object sender, RoutedEventArgs e)
    {
        await viewModel.RequestCodeAsync();
    }

    private void OnUseClick(object sender, RoutedEventArgs e)
    {
        viewModel.CancelPolling();
        // Setting DialogResult to true closes a dialog shown with ShowDialog, which then returns
        // true to the caller.
        DialogResult = true;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        viewModel.CancelPolling();
        DialogResult = false;
    }
}
