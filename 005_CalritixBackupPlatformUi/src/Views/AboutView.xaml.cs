using Calritix.Backup.Platform.Ui.ViewModels;
using Calritix.Backup.Platform.Ui.Shell;
using System.Windows.Controls;
namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// About / legal rights — brand mark, owner credits, install ID copy, and admin log-download gate.
/// </summary>
public partial class AboutView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AboutView"/> class.
    /// </summary>
    public AboutView(AboutViewModel viewModel)
    {
        // LogoImage exists only after InitializeComponent has run.
        InitializeComponent();
        DataContext = viewModel;
        LogoImage.Source = AppIconImageSource.Large();
    }
}
