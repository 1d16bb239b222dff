using Calritix.Backup.Platform.Ui.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Monthly billing summary per billable environment.
/// </summary>
public partial class BillingSummaryReportView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BillingSummaryReportView"/> class.
    /// </summary>
    public BillingSummaryReportView()
    {
        // Only loads the XAML; any data comes from a DataContext assigned elsewhere.
        InitializeComponent();
    }
}
