using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Depolama raporu.
/// </summary>
public partial class StorageReportView : UserControl
{
    /// <summary>
    /// Depolama rapor görünümü.
    /// </summary>
    public StorageReportView() => InitializeComponent();
}
