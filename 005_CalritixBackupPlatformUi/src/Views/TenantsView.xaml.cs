using System.Windows;
using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Shell;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Abone yönetimi.
/// </summary>
public partial class TenantsView : UserControl
{
    /// <summary>
    /// Abone ana listesi.
    /// </summary>
    public TenantsView() => InitializeComponent();
}
