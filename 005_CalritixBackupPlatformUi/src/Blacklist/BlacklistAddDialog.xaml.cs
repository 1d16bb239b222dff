/*
 * Hosts the manual blacklist add form. The confirm handler re-runs the view model's validation and
 * closes with a true DialogResult only when it passes; otherwise the window stays open.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Blacklist;

/// <summary>
/// Kara listeye kayit elle ekleme penceresi.
/// </summary>
public partial class BlacklistAddDialog : ChromelessWindow
{
    private readonly BlacklistAddViewModel viewModel;

    public BlacklistAddDialog(BlacklistAddViewModel viewModel)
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
