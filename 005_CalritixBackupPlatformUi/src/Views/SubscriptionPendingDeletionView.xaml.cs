using System.Windows;
using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Silinmek üzere planlanan aboneler.
/// </summary>
public partial class SubscriptionPendingDeletionView : UserControl
{
    /// <summary>
    /// Silinecek abone listesi.
    /// </summary>
    public SubscriptionPendingDeletionView() => InitializeComponent();
}
