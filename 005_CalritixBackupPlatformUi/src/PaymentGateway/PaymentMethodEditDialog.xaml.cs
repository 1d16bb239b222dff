using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.PaymentGateway;

public partial class PaymentMethodEditDialog : ChromelessWindow
{
    private readonly PaymentMethodEditViewModel viewModel;

    public PaymentMethodEditDialog(PaymentMethodEditViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        this.viewModel = viewModel;
        // The caller sets DialogTitle after construction, so the title is taken when the window opens.
        Loaded += (_, _) => Title = viewModel.DialogTitle;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // Closing is blocked while the IBAN is invalid, so a rejected number is never returned.
        if (!viewModel.Validate())
            return;

        DialogResult = true;
    }
}
