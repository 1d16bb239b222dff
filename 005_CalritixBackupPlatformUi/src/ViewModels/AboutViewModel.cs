using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Ana pencereden bağımsız yalın hakkında modeli.
/// </summary>
public sealed class AboutViewModel : ViewModelBase
{
    /// <summary>
    /// Sürüm bilgisini sağlayıcıdan alarak oluşturur.
    /// </summary>
    public AboutViewModel(ApplicationVersionProvider versionProvider)
    {
        // The version is read once here, so this property does not follow later changes in the
        // provider.
        DisplayVersion = versionProvider.DisplayVersion;
    }

    /// <summary>
    /// Ürün adı.
    /// </summary>
    public string ProductName => "Calritix Bulut Platform";

    /// <summary>
    /// Ürün özeti veya ikinci üst satır başlığı.
    /// </summary>
    public string ProductTagline => "Aktivasyon, validasyon ve provizyon yönetimi";

    /// <summary>
    /// Kurum adı.
    /// </summary>
    public string CompanyName => "Calritix Sistem Araçları";

    /// <summary>Görüntülenen sürüm.</summary>
    public string DisplayVersion { get; }
}
