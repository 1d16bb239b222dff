using System.Windows;
using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Abone bilgisayarları.
/// </summary>
public partial class TenantMachinesView : UserControl
{
    /// <summary>
    /// Abone bilgisayarları.
    /// </summary>
    public TenantMachinesView() => InitializeComponent();
}
