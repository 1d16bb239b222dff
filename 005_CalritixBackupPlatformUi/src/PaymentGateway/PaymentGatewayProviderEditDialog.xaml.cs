using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.PaymentGateway;

public partial class PaymentGatewayProviderEditDialog : ChromelessWindow
{
    private readonly PaymentGatewayProviderEditViewModel viewModel;

    public PaymentGatewayProviderEditDialog(PaymentGatewayProviderEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        // The caller sets DialogTitle after construction, so the title is taken when the window opens.
        Loaded += (_, _) => Title = viewModel.DialogTitle;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // The dialog stays open on invalid input so the message remains visible.
        if (!viewModel.Validate())
            return;

        DialogResult = true;
    }
}
