/*
 * Each change to Code or DisplayName reruns Revalidate, which checks the rules in order and stops
 * at the first one that fails. SetValidation then stores that message and IsValid together. The
 * view model does not listen to the Parameters collection or to edits inside its rows, so a
 * duplicate key shows up only when Validate runs on confirm or when another field changes.
 * LoadFrom fills the form from an existing provider, and ToRequest turns the form into the
 * outgoing request.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.PaymentGateway;

/// <summary>
/// Form state for a payment provider with its free-form key/value settings. Code and
/// DisplayName are validated, and parameter keys must be unique after trimming.
/// </summary>
public sealed class PaymentGatewayProviderEditViewModel : ViewModelBase
{
    private string code = string.Empty;
    private string displayName = string.Empty;
    private bool isEnabled;
    private PaymentGatewayParameterRow? selectedParameter;
    private string? validationMessage;
    private bool isValid;

    public PaymentGatewayProviderEditViewModel()
    {
        AddParameterCommand = new RelayCommand(() => Parameters.Add(new PaymentGatewayParameterRow()));
        // The null-forgiving operator holds because CanExecute requires a selected row. The
        // SelectedParameter setter raises CanExecuteChanged, so the command is enabled again
        // whenever the selection changes.
        RemoveParameterCommand = new RelayCommand(() => Parameters.Remove(SelectedParameter!), () => SelectedParameter != null);
        // Runs once so that an empty form starts out invalid, with the message of the first rule
        // already showing.
        Revalidate();
    }

    public string DialogTitle { get; set; } = "Yeni Ödeme Sağlayıcısı";

    public bool IsCodeEditable { get; set; } = true;

    public string Code
    {
        get => code;
        set { if (SetProperty(ref code, value)) Revalidate(); }
    }

    public string DisplayName
    {
        get => displayName;
        set { if (SetProperty(ref displayName, value)) Revalidate(); }
    }

    public bool IsEnabled
    {
        get => isEnabled;
        set => SetProperty(ref isEnabled, value);
    }

    public ObservableCollection<PaymentGatewayParameterRow> Parameters { get; } = [];

    public PaymentGatewayParameterRow? SelectedParameter
    {
        get => selectedParameter;
        set
        {
            if (SetProperty(ref selectedParameter, value))
                RemoveParameterCommand.RaiseCanExecuteChanged();
        }
    }

    public RelayCommand AddParameterCommand { get; }

    public RelayCommand RemoveParameterCommand { get; }

    public string? ValidationMessage
    {
        get => validationMessage;
        private set { if (SetProperty(ref validationMessage, value)) OnPropertyChanged(nameof(HasValidationMessage)); }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    public void LoadFrom(PaymentGatewayProviderRow provider)
    {
        Code = provider.Code;
        DisplayName = provider.DisplayName;
        IsEnabled = provider.IsEnabled;
        // The list is cleared first, so rows left from an earlier load or from edits do not mix
        // with the loaded ones.
        Parameters.Clear();
        foreach ((string key, string value) in provider.Parameters)
            Parameters.Add(new PaymentGatewayParameterRow { Key = key, Value = value });
        // This call is still needed because adding parameter rows triggers no validation. Also, if
        // Code and DisplayName already held the same values, their setters returned without
        // revalidating.
        Revalidate();
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        if (string.IsNullOrWhiteSpace(Code))
        {
            SetValidation("Kod zorunludur (ör. PayTR).");
            return;
        }

        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            SetValidation("Görünen ad zorunludur.");
            return;
        }

        // Blank keys are ignored and the rest are grouped after trimming with the default
        // case-sensitive comparison. "key" and " key " therefore form a group of two and fail,
        // while "Key" and "key" are allowed.
        if (Parameters
            .Where(parameter => !string.IsNullOrWhiteSpace(parameter.Key))
            .GroupBy(parameter => parameter.Key.Trim())
            .Any(group => group.Count() > 1))
        {
            SetValidation("Parametre anahtarları benzersiz olmalıdır.");
            return;
        }

        SetValidation(null);
    }

    /// <summary>
    /// Setting both values here keeps the rule that a null message means valid, and any message
    /// means invalid.
    /// </summary>
    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        IsValid = message == null;
    }

    /// <summary>
    /// Rows with a blank key are skipped and keys are trimmed, so " apiKey " and "apiKey" collide;
    /// Validate refuses such a pair before the request is built. A null value is sent as an empty
    /// string.
    /// </summary>
    public PaymentGatewayProviderEditRequest ToRequest() => new()
    {
        Code = Code,
        DisplayName = DisplayName,
        IsEnabled = IsEnabled,
        Parameters = Parameters
            .Where(parameter => !string.IsNullOrWhiteSpace(parameter.Key))
            .ToDictionary(parameter => parameter.Key.Trim(), parameter => parameter.Value ?? string.Empty)
    };
}
