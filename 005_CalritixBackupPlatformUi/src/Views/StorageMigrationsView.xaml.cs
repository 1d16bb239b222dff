using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Depolama taşıma yönetimi.
/// </summary>
public partial class StorageMigrationsView : UserControl
{
    /// <summary>
    /// Depolama taşıma listesi.
    /// </summary>
    public StorageMigrationsView() => InitializeComponent();
}
