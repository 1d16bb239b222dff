/*
 * Drives the first-run screen where the Platform API base address is entered, tested and saved.
 * Both commands parse the trimmed text into an absolute http or https Uri and write it to the
 * options store. Results go out only through events: ConnectionTested carries the health outcome,
 * SetupCompleted signals a saved address, and ExitRequested asks the host to quit, so a host must
 * subscribe to these events to act on them.
 */
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Shared.Platform;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Authentication;

public sealed record ConnectionTestResult(bool IsHealthy, string Message);

public sealed class FirstRunApiSetupViewModel : ViewModelBase
{
    private readonly IPlatformApiOptionsStore optionsStore;
    private readonly IPlatformHealthClient healthClient;
    private string apiAddress = string.Empty;
    private string statusMessage = "Devam etmeden önce Platform API adresini girin.";

    public FirstRunApiSetupViewModel(IPlatformApiOptionsStore optionsStore, IPlatformHealthClient healthClient)
    {
        this.optionsStore = optionsStore;
        this.healthClient = healthClient;
        // Both commands stay disabled while the address is blank; the ApiAddress setter re-raises
        // CanExecuteChanged so they react as the user types.
        TestConnectionCommand = new AsyncRelayCommand(_ => TestConnectionAsync(), () => !string.IsNullOrWhiteSpace(ApiAddress));
        SaveCommand = new AsyncRelayCommand(_ => SaveAsync(), () => !string.IsNullOrWhiteSpace(ApiAddress));
        ExitCommand = new RelayCommand(() => ExitRequested?.Invoke(this, EventArgs.Empty));
    }

    public event EventHandler? SetupCompleted;

    public event EventHandler? ExitRequested;

    public event EventHandler<ConnectionTestResult>? ConnectionTested;

    public string ApiAddress
    {
        get => apiAddress;
        set
        {
            if (SetProperty(ref apiAddress, value))
            {
                TestConnectionCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string StatusMessage
    {
        get => statusMessage;
        set => SetProperty(ref statusMessage, value);
    }

    public AsyncRelayCommand TestConnectionCommand { get; }

    public AsyncRelayCommand SaveCommand { get; }

    public RelayCommand ExitCommand { get; }

    private bool TryParseAddress(out Uri? uri)
    {
        // Trimming lets an address with surrounding spaces parse; the blank check repeats the
        // CanExecute rule for callers that execute a command directly.
        var address = ApiAddress.Trim();
        if (string.IsNullOrWhiteSpace(address))
        {
            StatusMessage = "Lütfen bir API adresi girin - örn. https://api.backupcloud.example";
            uri = null;
            return false;
        }

        if (!Uri.TryCreate(address, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            StatusMessage = "Geçerli bir adres girin - http:// veya https:// ile başlamalı.";
            uri = null;
            return false;
        }

        return true;
    }

    private async Task TestConnectionAsync()
    {
        if (!TryParseAddress(out var uri))
        {
            return;
        }

        StatusMessage = "Bağlantı test ediliyor...";
        // The address is stored before the check and stays stored even if the check reports a
        // failure or throws.
        optionsStore.Set(new PlatformApiOptions { BaseAddress = uri! });
        try
        {
            var health = await healthClient.CheckAsync();
            StatusMessage = health.IsHealthy
                ? "Bağlantı başarılı - Kaydet ve Devam Et'e basabilirsiniz."
                : $"Bağlantı kurulamadı: {health.Message}";
            ConnectionTested?.Invoke(this, new ConnectionTestResult(health.IsHealthy, StatusMessage));
        }
        catch (Exception ex)
        {
            // Any exception becomes a failed result, so ConnectionTested is raised on every path
            // that gets past parsing.
            StatusMessage = $"Bağlantı kurulamadı: {ex.Message}";
            ConnectionTested?.Invoke(this, new ConnectionTestResult(false, StatusMessage));
        }
    }

    private Task SaveAsync()
    {
        if (!TryParseAddress(out var uri))
        {
            return Task.CompletedTask;
        }

        optionsStore.Set(new PlatformApiOptions { BaseAddress = uri! });
        SetupCompleted?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
}
