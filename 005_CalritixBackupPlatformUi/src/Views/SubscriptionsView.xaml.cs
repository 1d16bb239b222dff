using System.Windows;
using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Abonelik listesi.
/// </summary>
public partial class SubscriptionsView : UserControl
{
    /// <summary>
    /// Abonelik listesi.
    /// </summary>
    public SubscriptionsView() => InitializeComponent();
}
