/*
 * Code-behind for a single-value input window. It binds the view model, focuses the text box once
 * loaded, and accepts only when Validate passes.
 */
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Controls;

public partial class TextInputDialog : ChromelessWindow
{
    private readonly TextInputViewModel viewModel;

    public TextInputDialog(TextInputViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();

        DataContext = viewModel;

        // Focus waits for Loaded, when the element is part of a shown visual tree.
        Loaded += (_, _) => ValueTextBox.Focus();
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!viewModel.Validate())
            return;

        DialogResult = true;

    }
}
