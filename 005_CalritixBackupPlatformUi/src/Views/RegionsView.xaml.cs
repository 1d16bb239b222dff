using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Bölge listesi.
/// </summary>
public partial class RegionsView : UserControl
{
    /// <summary>
    /// Bölge görünümü.
    /// </summary>
    public RegionsView() => InitializeComponent();
}
