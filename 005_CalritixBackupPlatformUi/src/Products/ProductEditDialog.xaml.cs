/*
 * Code-behind for the product edit dialog, bound to a ProductEditViewModel. When the window loads,
 * it checks the radio button that matches the view model's IsUserBased. The confirm button closes
 * the window with DialogResult true only after the view model's Validate succeeds.
 */
using System.Windows;
using System.Windows.Controls;

using Syncfusion.SfSkinManager;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Products;

public partial class ProductEditDialog : ChromelessWindow
{
    private readonly ProductEditViewModel viewModel;

    public ProductEditDialog(ProductEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        this.InitializeComponent();
        this.DataContext = viewModel;
        // The radio buttons are set in Loaded rather than in the constructor, so they are only
        // touched once the window has loaded.
        this.Loaded += this.OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Selects the radio button that matches IsUserBased when the
        // dialog opens.
        if (this.viewModel.IsUserBased)
        {
            this.UserBasedRadio.IsChecked = true;
        }
        else
        {
            this.StorageBasedRadio.IsChecked = true;
        }
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // When validation fails, the dialog stays open and DialogResult is left unset.
        if (!this.viewModel.Validate())
        {
            return;
        }

        this.DialogResult = true;
    }
}
