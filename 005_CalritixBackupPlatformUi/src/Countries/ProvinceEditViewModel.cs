/*
 * Backs the province add/edit form. The Code and Name setters re-run validation whenever a value
 * actually changes, and validation sets ValidationMessage and IsValid for binding. Validation also
 * runs on construction and after LoadFrom, so the state is current before the form is shown.
 * ToRequest then turns the fields into an edit request.
 */
namespace Calritix.Backup.Platform.Ui.Countries;

public sealed class ProvinceEditViewModel : Calritix.Platform.Common.Mvvm.ViewModelBase
{
    private string name = string.Empty;
    private string code = string.Empty;
    private string? validationMessage;
    private bool isValid;

    public string DialogTitle { get; set; } = "Yeni Şehir/İl";

    public ProvinceEditViewModel()
    {
        // An empty new form starts out invalid, with the name-required message already set.
        Revalidate();
    }

    public string Code
    {
        get => code;
        set
        {
            if (SetProperty(ref code, value))
            {
                Revalidate();
            }
        }
    }

    public string Name
    {
        get => name;
        set
        {
            if (SetProperty(ref name, value))
            {
                Revalidate();
            }
        }
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        private set
        {
            if (SetProperty(ref validationMessage, value))
            {
                // HasValidationMessage is computed, so it gets its change notification from here
                // whenever the message changes.
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    public void LoadFrom(Models.ProvinceRow province)
    {
        Code = province.Code;
        Name = province.Name;
        // Runs again because the setters only revalidate on an actual change; loading values equal
        // to the current ones would otherwise skip validation.
        Revalidate();
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // Name is checked first and each failure returns early, so at most one message shows at a
        // time. A blank Name hides any Code error.
        if (string.IsNullOrWhiteSpace(Name))
        {
            ValidationMessage = "Ad zorunludur.";
            IsValid = false;
            return;
        }

        // Code is optional and only its trimmed length counts. For example, "  ABC " counts as 3
        // characters, while a 17-character code fails.
        if (!string.IsNullOrWhiteSpace(Code) && Code.Trim().Length > 16)
        {
            ValidationMessage = "Kod en fazla 16 karakter olabilir.";
            IsValid = false;
            return;
        }

        ValidationMessage = null;
        IsValid = true;
    }

    public Models.ProvinceEditRequest ToRequest()
    {
        // A blank code is sent as null rather than as an empty string. Both values are trimmed,
        // matching how validation measured them.
        return new Models.ProvinceEditRequest
        {
            Code = string.IsNullOrWhiteSpace(Code) ? null : Code.Trim(),
            Name = Name.Trim()
        };
    }
}
