using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Overview dashboard — environment metrics for the primary shell landing page.
/// </summary>
public partial class DashboardView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DashboardView"/> class.
    /// </summary>
    public DashboardView()
    {
        // Only loads the XAML; the metrics come from a DataContext assigned elsewhere.
        InitializeComponent();
    }
}
