/*
 * Supplies the cancel prompt text from the plan title. Title is the only notifying input, and it
 * raises HeaderText as well, so a prompt already bound picks up a late title.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.MaintenancePlans;

public sealed class PlatformMaintenancePlanCancelViewModel : ViewModelBase
{
    private string title = string.Empty;

    public string Title
    {
        get => title;
        set
        {
            if (SetProperty(ref title, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>
    /// Re-announced when Title changes.
    /// </summary>
    public string HeaderText => $"'{Title}' bakım planını iptal etmek üzeresiniz";
}
