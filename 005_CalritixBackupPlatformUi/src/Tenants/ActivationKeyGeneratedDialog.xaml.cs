/*
 * Shows a regenerated activation key bound from its view model. The copy button puts the key on
 * the clipboard and sets the view model's copy status text, and close shuts the window without
 * setting a dialog result.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Tenants;

/// <summary>
/// Yeniden üretilen Aktivasyon Anahtarını gösteren pencere.
/// </summary>
public partial class ActivationKeyGeneratedDialog : ChromelessWindow
{
    private readonly ActivationKeyGeneratedViewModel viewModel;

    public ActivationKeyGeneratedDialog(ActivationKeyGeneratedViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(viewModel.ActivationKey);
        viewModel.CopyStatusMessage = "Aktivasyon Anahtarı panoya kopyalandı.";
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();
}
