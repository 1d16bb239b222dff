/*
 * Edit window for a region: it binds the given view model, and confirm sets a true dialog result
 * only when Validate passes, so a failed check leaves the window open.
 */
using Syncfusion.Windows.Shared;
using System.Windows;

namespace Calritix.Backup.Platform.Ui.Regions;

public partial class RegionEditDialog : ChromelessWindow
{
    private readonly RegionEditViewModel viewModel;

    public RegionEditDialog(RegionEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}
