using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Depolama kullanım yönetimi.
/// </summary>
public partial class StorageUsageView : UserControl
{
    /// <summary>
    /// Depolama kullanım görünümü.
    /// </summary>
    public StorageUsageView() => InitializeComponent();
}
