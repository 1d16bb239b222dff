using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Currencies;

public partial class CurrencyEditDialog : ChromelessWindow
{
    private readonly CurrencyEditViewModel viewModel;

    public CurrencyEditDialog(CurrencyEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        // The caller sets DialogTitle after construction, so the title is taken when the window opens.
        Loaded += (_, _) => Title = viewModel.DialogTitle;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // An invalid form keeps the window open. The view model has already set the message to
        // show.
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}
