using System.Windows;
using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Depolama sunucuları.
/// </summary>
public partial class StorageServersView : UserControl
{
    /// <summary>
    /// Depolama sunucu listesi.
    /// </summary>
    public StorageServersView() => InitializeComponent();
}
