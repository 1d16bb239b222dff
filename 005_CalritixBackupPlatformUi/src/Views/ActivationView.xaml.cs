using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Activation page.
/// </summary>
public partial class ActivationView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ActivationView"/> class.
    /// </summary>
    public ActivationView()
    {
        // Only loads the XAML; the page has no code-behind logic.
        InitializeComponent();
    }
}
