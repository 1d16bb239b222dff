/*
 * Backs the add/edit product dialog by holding the form fields, rechecking the required ones
 * whenever one of them changes, and exposing the result as IsValid and ValidationMessage.
 * IsCodeEditable switches between add and edit mode, which changes which fields are required and
 * whether ToRequest sends an initial version. Callers fill CategoryOptions before LoadFrom,
 * because LoadFrom picks the category out of that list. AddCategoryCommand opens a nested category
 * dialog, creates the category through the directory service, then appends it to the options and
 * selects it.
 */
namespace Calritix.Backup.Platform.Ui.Products;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Calritix.Backup.Platform.Ui.Categories;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

/// <summary>
/// ViewModel for <see cref="ProductEditDialog"/> (add or edit a product).
/// </summary>
public sealed class ProductEditViewModel : ViewModelBase
{
    private string dialogTitle = "Yeni Uygulama";

    /// <summary>
    /// DialogTitle and IsCodeEditable raise change notification, so the open dialog shows what the
    /// caller set after construction. Revalidate reads IsCodeEditable, so set it before LoadFrom too.
    /// </summary>
    public string DialogTitle
    {
        get => this.dialogTitle;
        set => this.SetProperty(ref this.dialogTitle, value);
    }

    private bool isCodeEditable = true;

    /// <summary>When true, the Code field is enabled; when false, the field is read-only.</summary>
    public bool IsCodeEditable
    {
        get => this.isCodeEditable;
        set
        {
            if (this.SetProperty(ref this.isCodeEditable, value))
            {
                this.OnPropertyChanged(nameof(this.IsEditMode));
                this.OnPropertyChanged(nameof(this.IsAddMode));
            }
        }
    }

    private readonly IProductDirectoryService productDirectoryService;
    private readonly Func<ProductCategoryEditDialog> categoryEditDialogFactory;
    private readonly WindowThemeManager themeManager;

    public ProductEditViewModel(IProductDirectoryService productDirectoryService, Func<ProductCategoryEditDialog> categoryEditDialogFactory, WindowThemeManager themeManager)
    {
        this.productDirectoryService = productDirectoryService;
        this.categoryEditDialogFactory = categoryEditDialogFactory;
        this.themeManager = themeManager;

        this.AddCategoryCommand = new AsyncRelayCommand(this.AddCategoryAsync);
        // Runs once while every field is still empty, so IsValid starts false and the first rule's
        // message (code required, in add mode) shows before any input.
        this.Revalidate();
    }

    public AsyncRelayCommand AddCategoryCommand { get; }

    private async Task AddCategoryAsync(CancellationToken cancellationToken)
    {
        // Each run builds a fresh dialog from the factory and applies the current theme to it
        // before it is shown.
        var categoryDialog = categoryEditDialogFactory();
        this.themeManager.ApplyCurrent(categoryDialog);

        // The owner is the active window, which is normally this product dialog, or else the main
        // window; with no current Application the owner stays null.
        var modalOwner = Application.Current?.Windows.OfType<Window>()
                                           .FirstOrDefault(w => w.IsActive)
                 ?? Application.Current?.MainWindow;
        categoryDialog.Owner = modalOwner;

        // The cast expects the factory's dialog to carry a ProductCategoryEditViewModel as
        // DataContext; it runs before the try, so a mismatch is not turned into a validation
        // message.
        var vm = (ProductCategoryEditViewModel)categoryDialog.DataContext;
        vm.DialogTitle = "Yeni Kategori";

        // Cancel or close gives false or null, so nothing is sent to the service.
        if (categoryDialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which the following lines need
            // because they set bound properties.
            var createdRow = await productDirectoryService
                .CreateCategoryFullAsync(vm.ToRequest(), cancellationToken)
                .ConfigureAwait(true);
            // Guid.Parse throws if the returned id is not a GUID; the general catch below then
            // shows that as a message.
            var newOption = new ProductCategoryOption(Guid.Parse(createdRow.CategoryId), createdRow.Name);

            // Assigns a new list instead of mutating the old one, so SetProperty sees a changed
            // reference and raises the change; the new option goes at the end.
            this.CategoryOptions = [.. this.CategoryOptions, newOption];
            this.SelectedCategory = newOption;
            this.CategoryText = newOption.Name;
        }
        catch (InvalidOperationException ex)
        {
            // Messages set here do not change IsValid, and the next Revalidate replaces them.
            this.ValidationMessage = ex.Message;
        }
        catch (Exception ex)
        {
            this.ValidationMessage = $"Kategori oluşturulamadı: {ex.GetType().Name} - {ex.Message}";
        }
    }

    private string code = string.Empty;

    private string name = string.Empty;

    private string? description;

    /// <summary>
    /// Starts empty, so LoadFrom cannot match any category until the caller supplies options.
    /// </summary>
    private IReadOnlyList<ProductCategoryOption> categoryOptions = Array.Empty<ProductCategoryOption>();

    private ProductCategoryOption? selectedCategory;

    /// <summary>
    /// Free text for a category not in the list; Revalidate accepts either a selection or non-blank
    /// text here.
    /// </summary>
    private string? categoryText;

    /// <summary>
    /// A single flag backs both IsStorageBased and IsUserBased, so the two are always opposites;
    /// the default false means storage-based.
    /// </summary>
    private bool isUserBasedPricing;

    private string? velopackUpdateFeedUrl;

    private string? versionNumber;

    private string? validationMessage;

    private bool isValid;

    private bool currentIsActive;

    private int activeTenantCount;

    /// <summary>
    /// True when in edit mode (Code field disabled). For code, pricing, and version fields to be disabled.
    /// </summary>
    public bool IsEditMode => !this.IsCodeEditable;

    /// <summary>
    /// True when in add mode (Code is editable). For making version mandatory.
    /// </summary>
    public bool IsAddMode => !this.IsEditMode;

    public string Code
    {
        get => this.code;
        set
        {
            if (this.SetProperty(ref this.code, value))
            {
                this.Revalidate();
            }
        }
    }

    public string Name
    {
        get => this.name;
        set
        {
            if (this.SetProperty(ref this.name, value))
            {
                this.Revalidate();
            }
        }
    }

    public string? Description
    {
        get => this.description;
        set => this.SetProperty(ref this.description, value);
    }

    public IReadOnlyList<ProductCategoryOption> CategoryOptions
    {
        get => this.categoryOptions;
        set => this.SetProperty(ref this.categoryOptions, value);
    }

    public ProductCategoryOption? SelectedCategory
    {
        get => this.selectedCategory;
        set
        {
            if (this.SetProperty(ref this.selectedCategory, value))
            {
                this.Revalidate();
            }
        }
    }

    public string? CategoryText
    {
        get => this.categoryText;
        set
        {
            if (this.SetProperty(ref this.categoryText, value))
            {
                this.Revalidate();
            }
        }
    }

    public bool IsStorageBased
    {
        get => !this.isUserBasedPricing;
        set
        {
            // Stores the inverse of the value and raises the change under IsUserBased's name, then
            // raises IsStorageBased itself, so both bindings refresh.
            if (this.SetProperty(ref this.isUserBasedPricing, !value, nameof(this.IsUserBased)))
            {
                this.OnPropertyChanged(nameof(this.IsStorageBased));
            }
        }
    }

    public bool IsUserBased
    {
        get => this.isUserBasedPricing;
        set
        {
            if (this.SetProperty(ref this.isUserBasedPricing, value))
            {
                this.OnPropertyChanged(nameof(this.IsStorageBased));
            }
        }
    }

    /// <summary>
    /// Any state other than user-based yields "StorageBased", the value sent in the request.
    /// </summary>
    public string PricingBasis =>
        this.IsUserBased ? "UserBased" : "StorageBased";

    public string? VelopackUpdateFeedUrl
    {
        get => this.velopackUpdateFeedUrl;
        set
        {
            if (this.SetProperty(ref this.velopackUpdateFeedUrl, value))
            {
                this.Revalidate();
            }
        }
    }

    public string? VersionNumber
    {
        get => this.versionNumber;
        set
        {
            if (this.SetProperty(ref this.versionNumber, value))
            {
                this.Revalidate();
            }
        }
    }

    public bool CurrentIsActive
    {
        get => this.currentIsActive;
        set
        {
            if (this.SetProperty(ref this.currentIsActive, value))
            {
                this.OnPropertyChanged(nameof(this.StatusDisplay));
            }
        }
    }

    public string StatusDisplay => this.CurrentIsActive ? "Aktif" : "Pasif";

    public int ActiveTenantCount
    {
        get => this.activeTenantCount;
        set => this.SetProperty(ref this.activeTenantCount, value);
    }

    public string? ValidationMessage
    {
        get => this.validationMessage;
        private set
        {
            if (this.SetProperty(ref this.validationMessage, value))
            {
                this.OnPropertyChanged(nameof(this.HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(this.ValidationMessage);

    public bool IsValid
    {
        get => this.isValid;
        private set => this.SetProperty(ref this.isValid, value);
    }

    public void LoadFrom(ProductRow product)
    {
        this.Code = product.Code;
        this.Name = product.Name;
        this.Description = product.Description;
        // Compares the Guid's default lower-case hyphenated text with the row's string id by exact
        // equality; with no match both the selection and CategoryText become null, and validation
        // then asks for a category.
        this.SelectedCategory = this.CategoryOptions.FirstOrDefault(c => c.CategoryId.ToString() == product.CategoryId);
        this.CategoryText = this.SelectedCategory?.Name;
        this.CurrentIsActive = product.IsActive;
        this.ActiveTenantCount = product.ActiveTenantCount;
        // The comparison ignores case, and null or any other value maps to storage-based.
        this.IsUserBased = string.Equals(product.PricingBasis, "UserBased", StringComparison.OrdinalIgnoreCase);
        this.VelopackUpdateFeedUrl = product.VelopackUpdateFeedUrl;
        // Needed because each setter only revalidates when its value actually changes, and the
        // optional fields set above never revalidate.
        this.Revalidate();
    }

    public bool Validate()
    {
        this.Revalidate();
        return this.IsValid;
    }

    /// <summary>
    /// Rules run in a fixed order, and the first one that fails sets its message and stops, so only
    /// one message shows at a time. For example, with a blank Name and a blank feed URL only the
    /// name message appears. The code rule applies only while Code is editable and the version rule
    /// only in add mode; Description and pricing are never checked.
    /// </summary>
    private void Revalidate()
    {
        if (string.IsNullOrWhiteSpace(this.Code) && this.IsCodeEditable)
        {
            this.SetValidation("Kod zorunludur.");
            return;
        }

        if (string.IsNullOrWhiteSpace(this.Name))
        {
            this.SetValidation("Ad zorunludur.");
            return;
        }

        if (this.SelectedCategory is null && string.IsNullOrWhiteSpace(this.CategoryText))
        {
            this.SetValidation("Bir kategori seçin ya da yeni bir kategori adı yazın.");
            return;
        }

        if (string.IsNullOrWhiteSpace(this.VelopackUpdateFeedUrl))
        {
            this.SetValidation("Güncelleme adresi zorunludur.");
            return;
        }

        if (this.IsAddMode && string.IsNullOrWhiteSpace(this.VersionNumber))
        {
            this.SetValidation("İlk versiyon numarası zorunludur.");
            return;
        }

        this.SetValidation(null);
    }

    /// <summary>
    /// Keeps the two outputs in step, so a null message means valid and any message means invalid.
    /// </summary>
    private void SetValidation(string? message)
    {
        this.ValidationMessage = message;
        this.IsValid = message is null;
    }

    /// <summary>
    /// The caller supplies the category id, and CategoryText is not resolved here. The version is
    /// trimmed and sent only in add mode, while the initial price fields are always null.
    /// </summary>
    public ProductEditRequest ToRequest(Guid categoryId)
    {
        return new ProductEditRequest
        {
            Code = this.Code,
            Name = this.Name,
            Description = this.Description,
            CategoryId = categoryId,
            PricingBasis = this.PricingBasis,
            VelopackUpdateFeedUrl = this.VelopackUpdateFeedUrl,
            InitialVersionNumber = this.IsAddMode ? this.VersionNumber?.Trim() : null,
            InitialPriceAmount = null,
            InitialPriceCurrency = null,
        };
    }
}
