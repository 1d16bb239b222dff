/*
 * Supplies the texts for the confirmation that activates or deactivates a product. All three texts
 * are computed on read from TargetIsActive and ProductName, so setters must raise notifications
 * for them.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

public sealed class ProductStatusViewModel : ViewModelBase
{
    private bool targetIsActive;

    private string productName = string.Empty;

    public string ProductName
    {
        get => productName;
        set
        {
            if (SetProperty(ref productName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    public bool TargetIsActive
    {
        get => targetIsActive;
        set
        {
            // Flipping the target changes every derived text, so each one gets its own change
            // notification; ProductName affects only HeaderText.
            if (SetProperty(ref targetIsActive, value))
            {
                OnPropertyChanged(nameof(HeaderText));
                OnPropertyChanged(nameof(WindowTitle));
                OnPropertyChanged(nameof(ActionButtonLabel));
            }
        }
    }

    public string WindowTitle => TargetIsActive ? "Uygulamayı Aktif Et" : "Uygulamayı Pasif Et";

    public string HeaderText => TargetIsActive
        ? $"'{ProductName}' uygulamasını aktif yapmak üzeresiniz"
        : $"'{ProductName}' uygulamasını pasif yapmak üzeresiniz. Pasif uygulamalara yeni abonelik açılamaz.";

    public string ActionButtonLabel => TargetIsActive ? "Aktif Et" : "Pasif Et";
}
