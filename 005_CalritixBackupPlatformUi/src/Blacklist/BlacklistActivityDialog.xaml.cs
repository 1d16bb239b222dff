/*
 * Hosts the blacklist activity view, binding the given view model and running its refresh command
 * at once so loading starts when the window is built.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Blacklist;

/// <summary>
/// Kara liste kayıt geçmişi penceresi.
/// </summary>
public partial class BlacklistActivityDialog : ChromelessWindow
{
    public BlacklistActivityDialog(BlacklistActivityViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.RefreshCommand.Execute(null);
    }
}
