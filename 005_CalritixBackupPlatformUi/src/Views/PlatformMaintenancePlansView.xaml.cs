using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.ViewModels;
using Syncfusion.UI.Xaml.TreeGrid;
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Maintenance plan management — root plans grouped with duration children.
/// </summary>
public partial class PlatformMaintenancePlansView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PlatformMaintenancePlansView"/> class.
    /// </summary>
    public PlatformMaintenancePlansView()
    {
        // Only loads the XAML; the plan tree is bound through a DataContext assigned elsewhere.
        InitializeComponent();
    }
}
