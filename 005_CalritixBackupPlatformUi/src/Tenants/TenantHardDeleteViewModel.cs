/*
 * Backs a type-to-confirm delete in which the user must enter the tenant title exactly.
 * IsConfirmed is announced again whenever either the title or the typed text changes.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Tenants;

public sealed class TenantHardDeleteViewModel : ViewModelBase
{
    private string title = string.Empty;

    /// <summary>
    /// Set by the caller after the dialog is built, so the header and the match are re-announced.
    /// </summary>
    public string Title
    {
        get => title;
        set
        {
            if (SetProperty(ref title, value))
            {
                OnPropertyChanged(nameof(HeaderText));
                OnPropertyChanged(nameof(IsConfirmed));
            }
        }
    }

    public string HeaderText => $"'{Title}' kiracısını KALICI olarak silmek üzeresiniz";

    private string? confirmationText;

    public string? ConfirmationText
    {
        get => confirmationText;
        set
        {
            if (SetProperty(ref confirmationText, value))
            {
                OnPropertyChanged(nameof(IsConfirmed));
            }
        }
    }

    /// <summary>
    /// Only surrounding whitespace is ignored and case must match: for the title Main Office, "
    /// Main Office " confirms but "main office" does not. Null typed text never matches a non-null
    /// title.
    /// </summary>
    public bool IsConfirmed => string.Equals(ConfirmationText?.Trim(), Title, StringComparison.Ordinal);
}
