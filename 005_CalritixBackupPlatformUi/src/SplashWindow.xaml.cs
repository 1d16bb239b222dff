using Calritix.Backup.Platform.Ui.Shell;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui;

/// <summary>
/// Startup splash — brand mark and application version.
/// </summary>
public partial class SplashWindow : ChromelessWindow
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SplashWindow"/> class.
    /// </summary>
    /// <param name="versionProvider">Supplies the version text shown under the logo.</param>
    public SplashWindow(ApplicationVersionProvider versionProvider)
    {
        // InitializeComponent must run first because LogoImage and VersionTextBlock are fields
        // that the generated XAML code assigns.
        InitializeComponent();
        LogoImage.Source = AppIconImageSource.Large();
        // The version text is read once here; a later change in the provider does not update the
        // splash.
        VersionTextBlock.Text = versionProvider.DisplayVersion;
    }
}
