using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Placeholder shown for reserved navigation destinations — no data binding required.
/// </summary>
public partial class ComingSoonView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ComingSoonView"/> class.
    /// </summary>
    public ComingSoonView()
    {
        // Only loads the XAML; the placeholder needs no DataContext.
        InitializeComponent();
    }
}
