/*
 * Backs a product list screen. RefreshAsync loads products and categories from the product
 * directory service into an unfiltered master list, and ApplyFilter copies the rows that match the
 * search text into the bound Products collection, keeping the selection by product id. The add,
 * edit, status and delete commands open a themed modal dialog owned by the main window and fill in
 * its view model. On confirmation they call the service with the session user id and then refresh.
 * The versions and prices commands show their dialog and refresh once it closes, whatever its
 * result. A service failure raised as InvalidOperationException only becomes StatusMessage text,
 * and Export writes the visible rows to a semicolon-separated CSV file.
 */
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Products;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Services.Http;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Windows;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>Ürün listesi ve ekle/düzelt akışı.</summary>
[SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase", Justification = "The 'ViewModel' suffix is mandated by the UI architecture (forbidden terms: Service/Repository/Manager/Handler/UiManager) and must not be renamed.")]
public sealed class ProductsViewModel : ViewModelBase
{
    private readonly IProductDirectoryService productDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly IPlatformSettingsService platformSettingsService;
    private readonly ICurrencyDirectoryService currencyDirectoryService;
    /// <summary>
    /// These factories are called once per command run. Each returned window's DataContext is cast
    /// to a concrete dialog view model, so a factory that supplies a different DataContext type
    /// makes the cast throw InvalidCastException.
    /// </summary>
    private readonly Func<ProductEditDialog> productEditDialogFactory;
    private readonly Func<ProductStatusDialog> productStatusDialogFactory;
    private readonly Func<ProductDeleteDialog> productDeleteDialogFactory;
    private readonly Func<ProductVersionsDialog> productVersionsDialogFactory;
    private readonly Func<ProductPricesDialog> productPricesDialogFactory;
    private readonly WindowThemeManager themeManager;
    /// <summary>
    /// Holds the unfiltered result of the last successful refresh. Products is the filtered copy
    /// shown in the view, and HasItems and the count messages read this list.
    /// </summary>
    private readonly List<ProductRow> allProducts = [];

    /// <summary>
    /// Replaced as a whole on refresh and extended when ResolveCategoryIdAsync creates a category,
    /// so a new category can be matched again before the next refresh.
    /// </summary>
    private List<ProductCategoryOption> categoryOptions = [];
    private bool hasItems;
    private ProductRow? selectedProduct;
    /// <summary>
    /// The constructor loads nothing, so this text stays until something calls the public
    /// RefreshAsync.
    /// </summary>
    private string statusMessage = "Uygulamalar henüz yüklenmedi.";
    private string searchText = string.Empty;

    public ObservableCollection<ProductRow> Products { get; } = [];

    public ProductsViewModel(
        IProductDirectoryService productDirectoryService,
        IPlatformSessionStore sessionStore,
        IPlatformSettingsService platformSettingsService,
        ICurrencyDirectoryService currencyDirectoryService,
        Func<ProductEditDialog> productEditDialogFactory,
        Func<ProductStatusDialog> productStatusDialogFactory,
        Func<ProductDeleteDialog> productDeleteDialogFactory,
        Func<ProductVersionsDialog> productVersionsDialogFactory,
        Func<ProductPricesDialog> productPricesDialogFactory,
        WindowThemeManager themeManager)
    {
        this.productDirectoryService = productDirectoryService;
        this.sessionStore = sessionStore;
        this.platformSettingsService = platformSettingsService;
        this.currencyDirectoryService = currencyDirectoryService;
        this.productEditDialogFactory = productEditDialogFactory;
        this.productStatusDialogFactory = productStatusDialogFactory;
        this.productDeleteDialogFactory = productDeleteDialogFactory;
        this.productVersionsDialogFactory = productVersionsDialogFactory;
        this.productPricesDialogFactory = productPricesDialogFactory;
        this.themeManager = themeManager;

        // Each CanExecute predicate is re-evaluated only when the matching RaiseCanExecuteChanged
        // call is made. A new condition that reads other state needs its own raise call wherever
        // that state changes.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedProduct is not null);
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedProduct is not null);
        ActivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(true, ct), () => SelectedProduct is { IsActive: false });
        DeactivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(false, ct), () => SelectedProduct is { IsActive: true });
        ShowVersionsCommand = new AsyncRelayCommand(ShowVersionsAsync, () => SelectedProduct is not null);
        ShowPricesCommand = new AsyncRelayCommand(ShowPricesAsync, () => SelectedProduct is not null);
        // The search command is disabled for blank text, and typing does not refilter, so clearing
        // the box shows all rows only at the next refresh.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        ExportCommand = new RelayCommand(Export, () => Products.Count > 0);
    }

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public AsyncRelayCommand ActivateCommand { get; }

    public AsyncRelayCommand DeactivateCommand { get; }

    public AsyncRelayCommand ShowVersionsCommand { get; }

    public AsyncRelayCommand ShowPricesCommand { get; }

    public RelayCommand SearchCommand { get; }

    public RelayCommand ExportCommand { get; }

    public string SearchText
    {
        get => searchText;
        set
        {
            if (SetProperty(ref searchText, value))
            {
                // Typing does not filter by itself. It only updates whether the search command is
                // enabled.
                SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public ProductRow? SelectedProduct
    {
        get => selectedProduct;
        set
        {
            if (SetProperty(ref selectedProduct, value))
            {
                // Re-query every command whose predicate reads SelectedProduct, including the
                // IsActive-based activate and deactivate pair.
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                ShowVersionsCommand.RaiseCanExecuteChanged();
                ShowPricesCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool HasItems
    {
        get => hasItems;
        // Reflects the unfiltered list, so it stays true when a search hides every row.
        private set => SetProperty(ref hasItems, value);
    }

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Uygulamalar yükleniyor...";
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which the bound ObservableCollection
            // and the later dialog calls need. If either call throws, the previous rows stay in
            // place and only the message changes.
            var items = await productDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);
            var categories = await productDirectoryService.ListCategoriesAsync(cancellationToken).ConfigureAwait(true);
            // A copy is taken so that later category appends never change the collection returned
            // by the service.
            categoryOptions = [.. categories];

            allProducts.Clear();
            allProducts.AddRange(items);

            // Reuses the current SearchText, so an active filter survives a refresh.
            ApplyFilter();
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private void ApplyFilter()
    {
        var term = SearchText?.Trim();
        IEnumerable<ProductRow> visible = allProducts;
        if (!string.IsNullOrWhiteSpace(term))
        {
            // This is a case-insensitive substring match over code, name, category name and id.
            // For example, the term "back" matches a row named "Backup Agent" and a row coded
            // "BACK-01". The query is lazy and runs during the loop below.
            visible = allProducts.Where(p =>
                p.Code.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                p.Name.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                p.CategoryName.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                p.ProductId.Contains(term, StringComparison.OrdinalIgnoreCase));
        }

        // Captured before the rebuild so the selection can be restored by ProductId rather than by
        // reference. If the row is filtered out or gone, SelectedProduct becomes null, which
        // disables the selection commands.
        var previouslySelectedId = SelectedProduct?.ProductId;

        Products.Clear();
        foreach (var product in visible)
        {
            Products.Add(product);
        }

        SelectedProduct = Products.FirstOrDefault(p => p.ProductId == previouslySelectedId);

        HasItems = allProducts.Count > 0;
        // With 10 products and 3 matching, the text shows 3 of 10 marked as filtered. With 0
        // products the empty message wins whatever the filter.
        StatusMessage = allProducts.Count == 0
            ? "Henüz uygulama yok."
            : Products.Count == allProducts.Count
                ? $"{allProducts.Count} uygulama."
                : $"{Products.Count} / {allProducts.Count} uygulama (filtrelendi).";
        // Export depends on Products.Count, so it is re-queried after every rebuild.
        ExportCommand.RaiseCanExecuteChanged();
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = productEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // The theme and owner are set before ShowDialog. When there is no current Application, the
        // owner is left null.
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var dialogViewModel = (ProductEditViewModel)dialog.DataContext;
        dialogViewModel.DialogTitle = "Yeni Uygulama";
        dialogViewModel.IsCodeEditable = true;
        dialogViewModel.CategoryOptions = categoryOptions;

        try
        {
            // Only an InvalidOperationException is swallowed here, which leaves the feed URL at
            // the dialog's default. Other exception types propagate out of the command.
            var preferences = await platformSettingsService.LoadAsync(cancellationToken).ConfigureAwait(true);
            dialogViewModel.VelopackUpdateFeedUrl = preferences.DefaultVelopackUpdateFeedUrl;
        }
        catch (InvalidOperationException)
        {
            // Varsayılan güncelleme adresinin alınamaması ekleme akışını bozmaz.
        }

        dialogViewModel.VersionNumber = "1.0.0";

        // ShowDialog returns bool?, and both null and false count as a cancel.
        if (!dialog.ShowDialog().GetValueOrDefault())
        {
            StatusMessage = "Uygulama ekleme iptal edildi.";
            return;
        }

        var categoryId = await ResolveCategoryIdAsync(dialogViewModel, cancellationToken).ConfigureAwait(true);
        // A null result means either that category resolution failed and already set its own
        // message, or that no category was given. In the second case nothing is sent and
        // StatusMessage keeps its previous text.
        if (categoryId is null)
        {
            return;
        }

        try
        {
            StatusMessage = "Uygulama oluşturuluyor...";
            // With no session, the user id sent is Guid.Empty.
            await productDirectoryService.CreateAsync(dialogViewModel.ToRequest(categoryId.Value), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Uygulama oluşturuldu.";
            // RefreshAsync replaces the success message with its own loading and count text.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        // The row is copied to a local so that later awaits and selection changes cannot swap the
        // product being edited.
        var product = SelectedProduct;
        if (product is null)
        {
            return;
        }

        var dialog = productEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var dialogViewModel = (ProductEditViewModel)dialog.DataContext;
        dialogViewModel.DialogTitle = "Uygulamayı Düzelt";
        // The code is read-only when editing, unlike in AddAsync.
        dialogViewModel.IsCodeEditable = false;
        dialogViewModel.CategoryOptions = categoryOptions;
        dialogViewModel.LoadFrom(product);

        if (!dialog.ShowDialog().GetValueOrDefault())
        {
            StatusMessage = "Uygulama düzenleme iptal edildi.";
            return;
        }

        var categoryId = await ResolveCategoryIdAsync(dialogViewModel, cancellationToken).ConfigureAwait(true);
        if (categoryId is null)
        {
            return;
        }

        try
        {
            StatusMessage = "Uygulama güncelleniyor...";
            // Guid.Parse throws FormatException for a non-GUID ProductId, and this catch does not
            // handle it. The row's Version from the last refresh is sent along with the request.
            await productDirectoryService.UpdateAsync(Guid.Parse(product.ProductId), dialogViewModel.ToRequest(categoryId.Value), product.Version, CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Uygulama güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>Dialog'dan alınan kategori adına karşılık gelen mevcut bir kategori varsa onu döndürür, yoksa önce oluşturup sonra döndürür, hiç ad girilmediyse seçili kategoriyi (o da yoksa <c>null</c>) döndürür.</summary>
    private async Task<Guid?> ResolveCategoryIdAsync(ProductEditViewModel dialogViewModel, CancellationToken cancellationToken)
    {
        // A worked trace of the checks. With "Tools" selected and " tools " typed, the trimmed
        // text matches case-insensitively and the selected id is returned. With "Utilities" typed
        // and not in the cache, the category is created. With blank text and nothing selected, the
        // result is null.
        var typedName = dialogViewModel.CategoryText?.Trim();

        if (dialogViewModel.SelectedCategory is not null
            && string.Equals(dialogViewModel.SelectedCategory.Name, typedName, StringComparison.OrdinalIgnoreCase))
        {
            return dialogViewModel.SelectedCategory.CategoryId;
        }

        if (string.IsNullOrWhiteSpace(typedName))
        {
            return dialogViewModel.SelectedCategory?.CategoryId;
        }

        // Because the match is case-insensitive, "TOOLS" reuses an existing "Tools" instead of
        // creating a duplicate. Only the cached list from the last refresh is searched.
        var existing = categoryOptions.FirstOrDefault(c => string.Equals(c.Name, typedName, StringComparison.OrdinalIgnoreCase));
        if (existing is not null)
        {
            return existing.CategoryId;
        }

        try
        {
            StatusMessage = "Yeni kategori oluşturuluyor...";
            var created = await productDirectoryService.CreateCategoryAsync(typedName, cancellationToken).ConfigureAwait(true);
            // A new list is built rather than changing the old one, so the instance already handed
            // to an open dialog stays as it was.
            categoryOptions = [.. categoryOptions, created];
            return created.CategoryId;
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
            return null;
        }
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        var product = SelectedProduct;
        if (product is null)
        {
            return;
        }

        // This repeats the CanExecute predicates and covers a run that skipped the re-query. It
        // reports that the row is already in the target state instead of calling the service.
        if (product.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive ? "Bu uygulama zaten aktif." : "Bu uygulama zaten pasif.";
            return;
        }

        var dialog = productStatusDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var dialogViewModel = (ProductStatusViewModel)dialog.DataContext;
        dialogViewModel.ProductName = product.Name;
        dialogViewModel.TargetIsActive = targetIsActive;

        if (!dialog.ShowDialog().GetValueOrDefault())
        {
            StatusMessage = "İşlem iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = targetIsActive ? "Uygulama aktif yapılıyor..." : "Uygulama pasif yapılıyor...";
            // The service receives the target state directly, not a toggle.
            await productDirectoryService.ChangeStatusAsync(Guid.Parse(product.ProductId), targetIsActive, CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = targetIsActive ? "Uygulama aktif yapıldı." : "Uygulama pasif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        var product = SelectedProduct;
        if (product is null)
        {
            return;
        }

        // Confirmation goes through the delete dialog. Nothing is removed when it is cancelled.
        var dialog = productDeleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var dialogViewModel = (ProductDeleteViewModel)dialog.DataContext;
        dialogViewModel.ProductName = product.Name;

        if (!dialog.ShowDialog().GetValueOrDefault())
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Uygulama siliniyor...";
            // On success the row disappears through the refresh below, not by being removed from
            // Products.
            await productDirectoryService.DeleteAsync(Guid.Parse(product.ProductId), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Uygulama silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>Seçili ürünün sürüm geçmişi penceresini açar — pencere kapanınca listeyi yeniler.</summary>
    private async Task ShowVersionsAsync(CancellationToken cancellationToken)
    {
        var product = SelectedProduct;
        if (product is null)
        {
            return;
        }

        var dialog = productVersionsDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var dialogViewModel = (ProductVersionsViewModel)dialog.DataContext;
        dialogViewModel.ProductId = Guid.Parse(product.ProductId);
        dialogViewModel.ProductName = product.Name;

        // The dialog result is ignored, and the list always reloads afterwards.
        dialog.ShowDialog();
        await RefreshAsync(cancellationToken).ConfigureAwait(true);
    }

    /// <summary>Seçili ürünün fiyat geçmişi penceresini açar — pencere kapanınca listeyi yeniler.</summary>
    private async Task ShowPricesAsync(CancellationToken cancellationToken)
    {
        var product = SelectedProduct;
        if (product is null)
        {
            return;
        }

        var dialog = productPricesDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var dialogViewModel = (ProductPricesViewModel)dialog.DataContext;
        dialogViewModel.ProductId = Guid.Parse(product.ProductId);
        dialogViewModel.ProductName = product.Name;
        // Besides the id and name, the prices dialog also gets the row's pricing basis.
        dialogViewModel.PricingBasis = product.PricingBasis;

        dialog.ShowDialog();
        await RefreshAsync(cancellationToken).ConfigureAwait(true);
    }

    private void Export()
    {
        // Repeats the ExportCommand predicate in case Export runs while the list is empty.
        if (Products.Count == 0)
        {
            return;
        }

        var dialog = new SaveFileDialog
        {
            Title = "Uygulamaları Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"uygulamalar-{DateTimeOffset.Now:yyyy-MM-dd}.csv",
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // The file is overwritten, and the UTF-8 encoding writes a byte order mark. Only the
            // filtered rows in Products are written, not allProducts.
            using var writer = new StreamWriter(dialog.FileName, append: false, Encoding.UTF8);
            writer.WriteLine("Durum;Kod;Ad;Aciklama;Kategori;UygulamaId");
            foreach (var product in Products)
            {
                writer.WriteLine(string.Join(';',
                    CsvField(product.StatusText),
                    CsvField(product.Code),
                    CsvField(product.Name),
                    CsvField(product.Description ?? string.Empty),
                    CsvField(product.CategoryName),
                    CsvField(product.ProductId)));
            }

            StatusMessage = $"{Products.Count} uygulama dışa aktarıldı.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = "Dışa aktarma başarısız: " + ex.Message;
        }
    }

    /// <summary>Noktalı virgüllü CSV için alanı kaçırır (gerekirse tırnakla).</summary>
    private static string CsvField(string value)
    {
        // Quotes a value that contains a semicolon, a double quote or a line feed, and doubles any
        // inner quotes. For example, a;b becomes "a;b" and say "hi" becomes "say ""hi""". A
        // carriage return alone does not trigger quoting, and a null value would throw, which is
        // why Description is coalesced at the call site.
        if (value.Contains(';') || value.Contains('"') || value.Contains('\n'))
        {
            return "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
        }

        return value;
    }

    /// <summary>
    /// Falls back to Guid.Empty when there is no current session, and the service calls above pass
    /// that value through unchanged.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}
