/*
 * Edits a platform user's email, display name, initial password and roles. Each field setter and
 * each change on a role option reruns Revalidate. Revalidate checks email, display name, password
 * and roles in that order and reports only the first failure. LoadFrom fills the fields and ticks
 * the roles the row holds. ToRequest returns the selected role values in RoleOptions order, which
 * follows the order of the enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Shared.Platform;
using Calritix.Platform.Common.Localization;
using Calritix.Platform.Common.Mvvm;
using Calritix.Platform.Validation;

namespace Calritix.Backup.Platform.Ui.PlatformUsers;

public sealed class PlatformUserEditViewModel : ViewModelBase
{
    private string emailAddress = string.Empty;
    private string? initialPassword;
    private string displayName = string.Empty;
    private string? validationMessage;
    /// <summary>
    /// Starts as false, and the constructor's Revalidate confirms this because the empty email
    /// fails the first rule.
    /// </summary>
    private bool isValid = false;

    public PlatformUserEditViewModel()
    {
        // RoleOptions is built by its initializer before the constructor body runs, and the list
        // never changes. Subscribing once here therefore covers every option for the life of the
        // view model. Any property change on an option, not only IsSelected, triggers
        // revalidation.
        foreach (PlatformUserRoleSelection option in RoleOptions)
            option.PropertyChanged += (_, _) => Revalidate();
        Revalidate();
    }

    private string dialogTitle = "Yeni Platform Kullanıcısı";

    public string DialogTitle
    {
        get => dialogTitle;
        set => SetProperty(ref dialogTitle, value);
    }

    private bool isEmailEditable = true;

    public bool IsEmailEditable
    {
        get => isEmailEditable;
        set => SetProperty(ref isEmailEditable, value);
    }

    private bool isPasswordVisible = true;

    /// <summary>
    /// Its setter does not revalidate, so changing it leaves IsValid stale until another field
    /// changes or Validate runs.
    /// </summary>
    public bool IsPasswordVisible
    {
        get => isPasswordVisible;
        set => SetProperty(ref isPasswordVisible, value);
    }

    /// <summary>
    /// None and User are left out, so neither can be offered or sent in a request. There is one
    /// selection object for each remaining enum value.
    /// </summary>
    public IReadOnlyList<PlatformUserRoleSelection> RoleOptions { get; } = Enum.GetValues<PlatformUserRole>()
        .Where(role => role != PlatformUserRole.None && role != PlatformUserRole.User)
        .Select(role => new PlatformUserRoleSelection(role, role.GetDisplayName()))
        .ToList();

    public string EmailAddress
    {
        get => emailAddress;
        set { if (SetProperty(ref emailAddress, value)) Revalidate(); }
    }

    public string? InitialPassword
    {
        get => initialPassword;
        set { if (SetProperty(ref initialPassword, value)) Revalidate(); }
    }

    public string DisplayName
    {
        get => displayName;
        set { if (SetProperty(ref displayName, value)) Revalidate(); }
    }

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

    public void LoadFrom(PlatformUserRow row)
    {
        EmailAddress = row.EmailAddress;
        DisplayName = row.DisplayName;
        // Each IsSelected change that actually flips fires the option's handler and revalidates.
        // The explicit call below covers a load where nothing changed. InitialPassword and
        // IsPasswordVisible are left as they are.
        foreach (PlatformUserRoleSelection option in RoleOptions)
            option.IsSelected = row.Roles.Contains(option.Value);
        Revalidate();
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        if (string.IsNullOrWhiteSpace(EmailAddress))
        {
            SetValidation("E-posta zorunludur.");
            return;
        }

        if (!EmailValidator.IsValid(EmailAddress))
        {
            SetValidation("Geçerli bir e-posta adresi girin.");
            return;
        }

        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            SetValidation("Ad Soyad zorunludur.");
            return;
        }

        // The password is required only while IsPasswordVisible is true. When it is hidden, an
        // empty password passes.
        if (IsPasswordVisible && string.IsNullOrWhiteSpace(InitialPassword))
        {
            SetValidation("İlk parola zorunludur.");
            return;
        }

        // Requires at least one role. An edit that clears every checkbox stays invalid until a
        // role is ticked again.
        if (!RoleOptions.Any(option => option.IsSelected))
        {
            SetValidation("En az bir rol seçilmelidir.");
            return;
        }

        SetValidation(null);
    }

    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        IsValid = message == null;
    }

    /// <summary>
    /// InitialPassword is copied as it is, even when IsPasswordVisible is false.
    /// </summary>
    public PlatformUserEditRequest ToRequest() => new()
    {
        EmailAddress = EmailAddress,
        InitialPassword = InitialPassword,
        DisplayName = DisplayName,
        Roles = RoleOptions.Where(option => option.IsSelected).Select(option => option.Value).ToList()
    };
}
