using Syncfusion.Windows.Tools.Controls;
using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Abone işlemleri özeti.
/// </summary>
public partial class TenantOperationsSummaryView : UserControl
{
    /// <summary>
    /// Süren abone işlemleri.
    /// </summary>
    public TenantOperationsSummaryView() => InitializeComponent();
}
