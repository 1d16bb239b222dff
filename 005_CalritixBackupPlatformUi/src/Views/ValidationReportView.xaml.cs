using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Abone validasyon raporu.
/// </summary>
public partial class ValidationReportView : UserControl
{
    /// <summary>
    /// Abone validasyon raporu.
    /// </summary>
    public ValidationReportView() => InitializeComponent();
}
