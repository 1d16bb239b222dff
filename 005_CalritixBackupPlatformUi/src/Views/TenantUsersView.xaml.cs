using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Shell;
namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Abone kullanıcıları.
/// </summary>
public partial class TenantUsersView : UserControl
{
    /// <summary>
    /// Abone kullanıcı listesi.
    /// </summary>
    public TenantUsersView() => InitializeComponent();
}
