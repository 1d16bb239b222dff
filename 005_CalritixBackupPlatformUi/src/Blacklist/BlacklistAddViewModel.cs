/*
 * Holds the manual blacklist add form and keeps ValidationMessage and IsValid in step with it.
 * Each change to the kind, value or reason re-runs Revalidate, which reports only the first
 * failing rule. The dialog's confirm handler calls Validate, and ToRequest turns the form into an
 * add request once validation has passed.
 */
using System.Collections.Generic;
using Calritix.Platform.Common.Mvvm;
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Blacklist;

/// <summary>
/// Kara listeye kayit elle ekleme dialogunun ViewModel'i — form validation'i burada.
/// </summary>
public sealed class BlacklistAddViewModel : ViewModelBase
{
    public BlacklistAddViewModel()
    {
        // Validating at construction makes a fresh form start invalid, showing the missing-kind
        // message.
        Revalidate();
    }

    /// <summary>
    /// These kind strings must match the cases in IsValidForKind and in the message switch in
    /// Revalidate.
    /// </summary>
    public static IReadOnlyList<BlacklistKindOption> KindOptions { get; } =
    [
        new("TaxOrNationalId", "VKN/TC Kimlik No"),
        new("Email", "E-posta"),
        new("Phone", "Telefon"),
        new("Machine", "Makine Parmak İzi"),
    ];

    private BlacklistKindOption? _selectedKind;
    private string _value = string.Empty;
    private string _reason = string.Empty;
    private string? _validationMessage;
    private bool _isValid;

    public BlacklistKindOption? SelectedKind
    {
        get => _selectedKind;
        set
        {
            if (SetProperty(ref _selectedKind, value))
            {
                Revalidate();
            }
        }
    }

    public string Value
    {
        get => _value;
        set
        {
            if (SetProperty(ref _value, value))
            {
                Revalidate();
            }
        }
    }

    public string Reason
    {
        get => _reason;
        set
        {
            if (SetProperty(ref _reason, value))
            {
                Revalidate();
            }
        }
    }

    public string? ValidationMessage
    {
        get => _validationMessage;
        private set
        {
            if (SetProperty(ref _validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => _isValid;
        private set => SetProperty(ref _isValid, value);
    }

    /// <summary>
    /// Dialogun confirm butonundan cagrilir — gecerlilik durumunu doner.
    /// </summary>
    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // Checks run in the order kind, value, format, reason. For example, an empty value with no
        // reason reports only the missing value.
        if (SelectedKind is null)
        {
            SetValidation("Tür zorunludur.");
            return;
        }

        if (string.IsNullOrWhiteSpace(Value))
        {
            SetValidation("Değer zorunludur.");
            return;
        }

        if (SelectedKind is not null && !IsValidForKind(SelectedKind.Kind, Value))
        {
            SetValidation(SelectedKind.Kind switch
            {
                "Email" => "Geçerli bir e-posta adresi girin.",
                "Phone" => "Geçerli bir telefon numarası girin.",
                "TaxOrNationalId" => "Geçerli bir VKN veya TC Kimlik No girin.",
                _ => "Değer bu tür için geçerli değil.",
            });
            return;
        }

        if (string.IsNullOrWhiteSpace(Reason))
        {
            SetValidation("Gerekçe zorunludur.");
            return;
        }

        SetValidation(null);
    }

    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        // IsValid depends only on whether a message was set, so the two never disagree.
        IsValid = message is null;
    }

    private static bool IsValidForKind(string kind, string value)
    {
        // Machine and any unlisted kind accept any non-blank value. Email and Phone pass their
        // format checks to shared validators, and TaxOrNationalId passes when IsValidEither
        // accepts it.
        return kind switch
        {
            "Email" => Calritix.Platform.Validation.EmailValidator.IsValid(value),
            "Phone" => Calritix.Platform.Common.Phone.PhoneNumberDeepValidator.IsValid(value),
            "TaxOrNationalId" => Calritix.Platform.Validation.TaxIdentityValidator.IsValidEither(value),
            // Machine fingerprint formatı serbest input — value format kontrolü yok.
            "Machine" => true,
            _ => true,
        };
    }

    /// <summary>
    /// Requires a selected kind, which a passed Validate ensures. Value and reason are sent exactly
    /// as typed, without trimming.
    /// </summary>
    public BlacklistedIdentityAddRequest ToRequest()
    {
        return new BlacklistedIdentityAddRequest
        {
            Kind = SelectedKind!.Kind,
            Value = Value,
            Reason = Reason,
        };
    }
}
