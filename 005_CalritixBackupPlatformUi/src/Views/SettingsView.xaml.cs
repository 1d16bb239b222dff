/*
 * Connects the settings page to a PlatformSettingsViewModel and copies secret values between
 * PasswordBox controls and the view model by hand, because PasswordBox.Password is not a bindable
 * property in WPF. When the view model raises PreferencesLoaded, the stored values are pushed into
 * the boxes; each PasswordChanged handler then writes a box's current text back to its matching
 * view model property. The provisioning buttons run the view model's async operations and report
 * any exception through the view model's status message.
 */
using Calritix.Backup.Platform.Ui.Settings;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Platform ayarları.
/// </summary>
public partial class SettingsView : UserControl
{
    /// <summary>
    /// The view model that is also the DataContext and is the only source and target for every
    /// password box below.
    /// </summary>
    private readonly PlatformSettingsViewModel viewModel;

    /// <summary>
    /// Ayarlar sayfası.
    /// </summary>
    public SettingsView(PlatformSettingsViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        // Without this subscription the password boxes would stay empty after preferences load,
        // since no binding fills them.
        this.viewModel.PreferencesLoaded += OnPreferencesLoaded;
    }

    private void OnPreferencesLoaded(object? sender, EventArgs e)
    {
        SmsApiKeyBox.Password = viewModel.SmsApiKey;
        WhatsAppApiKeyBox.Password = viewModel.WhatsAppApiKey;
        ProvisioningSmtpPasswordBox.Password = viewModel.ProvisioningSmtpPassword;
        ProvisioningSecretKeyBox.Password = viewModel.ProvisioningSecretKey;
        ProvisioningSmsApiKeyBox.Password = viewModel.ProvisioningSmsApiKey;
        ForeksPasswordBox.Password = viewModel.ForeksPassword;
        ClientApiKeyBox.Password = viewModel.ClientApiKey;
        OtpSmtpPasswordBox.Password = viewModel.OtpSmtpPassword;
    }

    private void OnProvisioningSmtpPasswordChanged(object sender, RoutedEventArgs e)
        => viewModel.ProvisioningSmtpPassword = ProvisioningSmtpPasswordBox.Password;

    private void OnOtpSmtpPasswordChanged(object sender, RoutedEventArgs e)
        => viewModel.OtpSmtpPassword = OtpSmtpPasswordBox.Password;

    private void OnProvisioningSecretKeyChanged(object sender, RoutedEventArgs e)
        => viewModel.ProvisioningSecretKey = ProvisioningSecretKeyBox.Password;

    private void OnProvisioningSmsApiKeyChanged(object sender, RoutedEventArgs e)
        => viewModel.ProvisioningSmsApiKey = ProvisioningSmsApiKeyBox.Password;

    private void OnWhatsAppPairClick(object sender, RoutedEventArgs e)
    {
        viewModel.OpenWhatsAppPairingDialog();
    }

    /// <summary>
    /// Any failure here, in generation, in the dialog or in the file write, is caught and shown as
    /// a status message.
    /// </summary>
    private async void OnGenerateProvisioningFileClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var json = await viewModel.TryGenerateProvisioningFileAsync();
            // A null result means generation produced nothing, so no folder dialog is shown.
            if (json is null)
                return;

            // Relies on a product being selected whenever generation returns JSON.
            var productCode = viewModel.SelectedProvisioningProduct!.Code;

            var folderPicker = new OpenFolderDialog
            {
                Title = "Provizyon dosyasının kaydedileceği üst klasörü seçin"
            };
            // ShowDialog returns a nullable bool, so both cancel (false) and a closed dialog
            // (null) end here with nothing written.
            if (folderPicker.ShowDialog() != true)
                return;

            // The file goes into a subfolder named after the product code, for example
            // "<chosen>/ABC/calritix-provisioning.enc". An existing file there is overwritten.
            var folderPath = Path.Combine(folderPicker.FolderName, productCode);
            // Does nothing if the product folder already exists.
            Directory.CreateDirectory(folderPath);
            var filePath = Path.Combine(folderPath, "calritix-provisioning.enc");
            File.WriteAllText(filePath, json, Encoding.UTF8);
            viewModel.ReportProvisioningLocalFileOutcome($"Provizyon dosyası üretildi ve kaydedildi: {filePath}");
        }
        catch (Exception ex)
        {
            viewModel.ReportProvisioningLocalFileOutcome($"Provizyon dosyası üretilemedi: {ex.Message}");
        }
    }

    private async void OnPublishProvisioningFileClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Failures from publishing are reported through the same status message as local file
            // generation.
            await viewModel.PublishProvisioningAsync();
        }
        catch (Exception ex)
        {
            viewModel.ReportProvisioningLocalFileOutcome($"Provizyon yayınlanamadı: {ex.Message}");
        }
    }

    private void OnSmsApiKeyChanged(object sender, RoutedEventArgs e)
        => viewModel.SmsApiKey = SmsApiKeyBox.Password;

    private void OnForeksPasswordChanged(object sender, RoutedEventArgs e)
        => viewModel.ForeksPassword = ForeksPasswordBox.Password;

    private void OnWhatsAppApiKeyChanged(object sender, RoutedEventArgs e)
        => viewModel.WhatsAppApiKey = WhatsAppApiKeyBox.Password;

    private void OnClientApiKeyChanged(object sender, RoutedEventArgs e)
        => viewModel.ClientApiKey = ClientApiKeyBox.Password;

    /// <summary>
    /// Shows the key returned by the view model in the box.
    /// </summary>
    private void OnGenerateClientApiKeyClick(object sender, RoutedEventArgs e)
        => ClientApiKeyBox.Password = viewModel.GenerateClientApiKey();
}
