using System.Windows;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.MessageBox.Ui.Core.Enums;
using Calritix.MessageBox.Ui.Core.Interfaces;
using Calritix.MessageBox.Ui.Localization;
using Calritix.MessageBox.Ui.Services;
using CalritixBackupPlatform.Infrastructure.Data;
using CalritixBackupPlatform.Infrastructure.Persistence.AuditLog.SecurityAuditLog;
using CalritixBackupPlatform.Infrastructure.Persistence.Settings;
using CalritixBackupPlatform.Infrastructure.Persistence.Settings.Entities;
using CalritixBackupPlatform.Infrastructure.Persistence.Update;
using CalritixBackupPlatform.Platform.Infrastructure;
using DotNetEnv;
using Microsoft.Extensions.DependencyInjection;

namespace Calritix.Backup.Platform.Ui;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
    #region Event Overriders

    protected override async void OnStartup(StartupEventArgs e)
    {
        var splash = new SplashWindow();
        splash.Show();

        try
        {
            base.OnStartup(e);
            LoadDevEnvironmentVariables();
            LoadLanguage();
            WindowThemeManager.Instance.Initialize();

            var builder = PlatformHost.CreateApplicationBuilder(e.Args);
            PlatformHostBuilder.Build(builder);

            var app = builder.Build();
            await app.StartAsync();

            await app.Services.GetRequiredService<ISettingsService<OidcSettings>>()
                .Load();

            var window = new LandingWindow();
            window.Closing += (_, _) =>
            {
                _ = app.StopAsync();
                _ = app.DisposeAsync();
            };
            window.Show();

            await app.Services.GetRequiredService<IBackgroundWorkerService>()
                .HandleAppAfterReboot().ConfigureAwait(false);

            await app.Services.GetRequiredService<IAuditLogService>()
                .WriteAsync(1, "AppOpePerformedMsg", bBgChannel: true)
                .ConfigureAwait(false);

            await app.Services.GetRequiredService<IUpdateService>()
                .CheckUpdateInfoFromGithub()
                .ConfigureAwait(false);

            var updatePrefService = app.Services.GetRequiredService<IUpdateService>();
            var prefResult = await updatePrefService.GetUpdatePreferencesAsync().ConfigureAwait(false);
            if (prefResult.IsSuccess && !prefResult.Data.HasUserChosenAsync)
            {
                Current.Dispatcher.Invoke(() =>
                {
                    var dialog = new Calritix.Backup.Platform.Ui.Settings.UpdateSettings.UpdatePreferenceDialog();
                    dialog.ShowDialog();
                });
            }
        }
        finally
        {
            splash.CloseSplash();
        }
    }

    private void LoadDevEnvironmentVariables()
    {
        #if DEBUG
            Env.Load();
        #endif
    }

    private void LoadLanguage()
    {
        LocalizationManager.LanguageProvider = key =>
            LanguageManager.Instance.GetString(key);

        StaticMessageBox.SetDefaults(defaultLanguage: Languages.Tr);
        StaticMessageBox.ConfigureSelfContainedLanguages();
    }

    #endregion
}
