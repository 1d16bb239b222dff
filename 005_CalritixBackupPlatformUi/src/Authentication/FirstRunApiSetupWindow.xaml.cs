/*
 * Window that hosts the first-run API setup model, turning the model's events into dialog results
 * and showing each connection test outcome in a message box.
 */
using System.Windows;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.MessageBox.Ui;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Authentication;

public partial class FirstRunApiSetupWindow : ChromelessWindow
{
    private readonly FirstRunApiSetupViewModel viewModel;

    public FirstRunApiSetupWindow(FirstRunApiSetupViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        LogoImage.Source = AppIconImageSource.Large();
        // These subscriptions are the only path from the model's commands to closing the window;
        // true means the address was saved, and false means the user chose to exit.
        this.viewModel.SetupCompleted += OnSetupCompleted;
        this.viewModel.ExitRequested += OnExitRequested;
        this.viewModel.ConnectionTested += OnConnectionTested;
    }

    private void OnSetupCompleted(object? sender, EventArgs e)
    {
        DialogResult = true;
    }

    private void OnExitRequested(object? sender, EventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void OnConnectionTested(object? sender, ConnectionTestResult result)
    {
        AppMessageBox.Show(result.Message, result.IsHealthy ? "Bağlantı Başarılı" : "Bağlantı Başarısız",
            MessageBoxButton.OK, result.IsHealthy ? MessageBoxImage.Information : MessageBoxImage.Warning);
    }
}
