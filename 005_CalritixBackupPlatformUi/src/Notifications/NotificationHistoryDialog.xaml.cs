/*
 * Binds the window to the notification history view model it is given; the close handler sets
 * DialogResult to true, which ends the modal ShowDialog call.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Notifications;

public partial class NotificationHistoryDialog : ChromelessWindow
{
    public NotificationHistoryDialog(NotificationHistoryViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
