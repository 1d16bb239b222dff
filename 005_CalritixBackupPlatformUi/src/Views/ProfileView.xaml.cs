using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Profil alanı.
/// </summary>
public partial class ProfileView : UserControl
{
    /// <summary>
    /// Kullanıcı profili.
    /// </summary>
    public ProfileView() => InitializeComponent();
}
