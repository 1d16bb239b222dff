/*
 * Hosts the blacklist removal confirmation. The confirm handler closes with a true DialogResult
 * only after the view model's Validate passes; otherwise the window stays open showing its
 * message.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Blacklist;

/// <summary>
/// Kara liste kaydini kaldirma gerekcesi + yanlis-klik korumali "Evet, Kaldır" onayi.
/// </summary>
public partial class BlacklistDeleteDialog : ChromelessWindow
{
    private readonly BlacklistDeleteViewModel viewModel;

    public BlacklistDeleteDialog(BlacklistDeleteViewModel viewModel)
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
