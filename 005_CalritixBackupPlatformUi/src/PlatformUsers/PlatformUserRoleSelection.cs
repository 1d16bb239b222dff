/*
 * Pairs one PlatformUserRole with its display text and a change-notifying IsSelected flag, so a
 * list of these can drive checkboxes. The role and its label are fixed at construction; only the
 * selection changes afterwards.
 */
using Calritix.Backup.Shared.Platform;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.PlatformUsers;

/// <summary>Bir Platform rolunun, yeni/duzenlenen kullanicinin <c>GlobalRoles</c>'una dahil edilip edilmedigini isaretlendigi secim kutusu.</summary>
public sealed class PlatformUserRoleSelection : ViewModelBase
{
    private bool isSelected;

    public PlatformUserRoleSelection(PlatformUserRole value, string displayName)
    {
        Value = value;
        DisplayName = displayName;
    }

    public PlatformUserRole Value { get; }

    public string DisplayName { get; }

    public bool IsSelected
    {
        get => isSelected;
        set => SetProperty(ref isSelected, value);
    }
}
