/*
 * Holds the state of the dialog that issues an activation document for one tenant: the caller
 * fills in the title and the product list, the user picks a product and may add a note, and
 * Validate decides whether the dialog may close as confirmed.
 */
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Tenants;

/// <summary>
/// Kiracıya seçilen uygulama için aktivasyon belgesi üretme penceresinin ViewModel'i: uygulama ve
/// isteğe bağlı not.
/// </summary>
public sealed class TenantActivationIssueViewModel : ViewModelBase
{
    private string tenantTitle = string.Empty;
    private IReadOnlyList<ProductOption> productOptions = Array.Empty<ProductOption>();
    private ProductOption? selectedProduct;
    private string? note;
    private string? validationMessage;

    /// <summary>
    /// Set by the caller after the dialog is built, so the header is re-announced with it.
    /// </summary>
    public string TenantTitle
    {
        get => tenantTitle;
        set
        {
            // HeaderText is computed from the title, so it is re-announced only when the title
            // actually changed.
            if (SetProperty(ref tenantTitle, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    public string HeaderText => $"'{TenantTitle}' kiracısı için aktivasyon belgesi üretilecek";

    public IReadOnlyList<ProductOption> ProductOptions
    {
        get => productOptions;
        set => SetProperty(ref productOptions, value);
    }

    public ProductOption? SelectedProduct
    {
        get => selectedProduct;
        set => SetProperty(ref selectedProduct, value);
    }

    public string? Note
    {
        get => note;
        set => SetProperty(ref note, value);
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        set
        {
            // HasValidationMessage is derived from the text, so it is re-announced whenever the
            // message changes.
            if (SetProperty(ref validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    /// <summary>
    /// Only the product choice is checked and the note may stay empty; a passing check clears any
    /// earlier message.
    /// </summary>
    public bool Validate()
    {
        if (SelectedProduct is null)
        {
            ValidationMessage = "Bir uygulama seçin.";
            return false;
        }

        ValidationMessage = null;
        return true;
    }
}
