using Calritix.Backup.Application.Platform;
using Calritix.Backup.Infrastructure;
using Calritix.Backup.Migrator.Migration;
using Calritix.Backup.Platform.Ui.Authentication;
using Calritix.Backup.Platform.Ui.Provisioning;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Services.Http;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Shared.Platform;
using Calritix.Backup.Shared.Ui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Migrator;

/// <summary>
/// Tasima aracinin girisi: konsolun altyapi kayitlarini ve dizin servislerini (oturumlu HTTP istemcileri)
/// kurar, platform API adresini konsolun kaydettigi dosyadan okur, konsolun giris penceresiyle oturum
/// actirir ve ardindan <see cref="MainWindow"/>'u gosterir.
/// </summary>
public partial class App : System.Windows.Application
{
    private IHost? host;

    /// <summary>
    /// Giris penceresi ana pencereden once kapandigi icin kapanis acik (explicit) tutulur; ana pencere
    /// atandiktan sonra onun kapanmasi uygulamayi bitirir. Her hata mesajla bildirilip uygulama kapatilir.
    /// </summary>
    private async void Application_Startup(object sender, System.Windows.StartupEventArgs e)
    {
        ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
        try
        {
            host = Host.CreateDefaultBuilder(e.Args)
                .ConfigureServices((_, services) =>
                {
                    services.AddCalritixBackupInfrastructure();
                    // The provisioning reader opens the settings file with the product's master key, as in the console.
                    services.Configure<Calritix.Backup.Infrastructure.Provisioning.ProvisioningSettingsReaderOptions>(
                        options => options.MasterKey = MasterKeyProvider.Value);
                    // The API address is the one the platform console saved; both interfaces share
                    // the one store, as in the console.
                    services.AddSingleton<PersistedPlatformApiOptionsStore>();
                    services.AddSingleton<IPlatformApiOptionsStore>(provider => provider.GetRequiredService<PersistedPlatformApiOptionsStore>());
                    services.AddSingleton<IOptions<PlatformApiOptions>>(provider => provider.GetRequiredService<PersistedPlatformApiOptionsStore>());
                    services.AddPlatformAuthorizedHttpClient<ITenantDirectoryService, HttpTenantDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<ISubscriptionDirectoryService, HttpSubscriptionDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<IStorageServerDirectoryService, HttpStorageServerDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<ITenantMachineDirectoryService, HttpTenantMachineDirectoryService>();
                    // The console's sign-in window and what it needs.
                    services.AddSingleton(new ThemePreferenceStore("Platform.Ui"));
                    services.AddSingleton<WindowThemeManager>();
                    services.AddSingleton<LoginPreferenceStore>();
                    services.AddSingleton<ApplicationVersionProvider>();
                    services.AddTransient<SignInViewModel>();
                    services.AddTransient<BootstrapAdminViewModel>();
                    services.AddTransient<BootstrapAdminDialog>();
                    services.AddTransient<Func<BootstrapAdminDialog>>(provider => () => provider.GetRequiredService<BootstrapAdminDialog>());
                    services.AddTransient<SignInWindow>();
                    services.AddSingleton<LegacyBackupMigrationService>();
                    services.AddSingleton<MainViewModel>();
                    services.AddSingleton<MainWindow>();
                })
                .Build();

            var signInWindow = host.Services.GetRequiredService<SignInWindow>();
            await host.Services.GetRequiredService<WindowThemeManager>().ApplySavedAsync(signInWindow);
            if (signInWindow.ShowDialog() != true)
            {
                Shutdown();
                return;
            }

            // The view model starts loading the directory in its constructor, so it is created only
            // after sign-in, on the UI thread.
            var window = host.Services.GetRequiredService<MainWindow>();
            MainWindow = window;
            ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;
            window.Show();
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(
                $"Tasima araci baslatilamadi:{Environment.NewLine}{ex.GetBaseException().Message}",
                "Baslatma hatasi",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
            Shutdown();
        }
    }

    /// <summary>Kapanista host'u birakir.</summary>
    protected override void OnExit(System.Windows.ExitEventArgs e)
    {
        host?.Dispose();
        base.OnExit(e);
    }
}
