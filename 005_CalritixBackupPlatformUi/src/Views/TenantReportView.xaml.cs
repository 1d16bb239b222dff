using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Abone raporu.
/// </summary>
public partial class TenantReportView : UserControl
{
    /// <summary>
    /// Abone rapor görünümü.
    /// </summary>
    public TenantReportView() => InitializeComponent();
}
