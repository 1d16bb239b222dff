/*
 * Holds the admin category list in Categories and runs add, edit, activate, deactivate and delete
 * through modal dialogs. Every flow except add captures the selected row, fills the dialog's view
 * model from it, acts only when ShowDialog returns true, and then calls the directory service.
 * Progress, success or the InvalidOperationException message goes to StatusMessage. Which commands
 * are available follows from the selected row's IsActive and ProductCount, and is re-evaluated
 * whenever SelectedCategory changes, including when RefreshAsync restores it by id.
 */
using System.Collections.ObjectModel;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Categories;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Backs the product categories screen ("Uygulama Kategorileri"): lists every category for the
/// admin and runs the add, edit, status (with reason) and delete flows. Each successful call
/// reloads the list from the directory service.
/// </summary>
public sealed class CategoriesViewModel : ViewModelBase
{
    /// <summary>
    /// Supplies the category list and carries out every create, update, status and delete call made
    /// here.
    /// </summary>
    private readonly IProductDirectoryService productDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// A single dialog factory serves both adding and editing; the caller sets the title and, when
    /// editing, loads the row.
    /// </summary>
    private readonly Func<ProductCategoryEditDialog> editDialogFactory;
    private readonly Func<ProductCategoryStatusDialog> statusDialogFactory;
    private readonly Func<ProductCategoryDeleteDialog> deleteDialogFactory;
    /// <summary>
    /// Applies the current theme to each dialog before it is shown.
    /// </summary>
    private readonly WindowThemeManager themeManager;

    /// <summary>
    /// True when the last successful load returned at least one category.
    /// </summary>
    private bool hasItems;
    private string statusMessage = "Kategoriler henüz yüklenmedi.";
    private ProductCategoryRow? selectedCategory;

    public CategoriesViewModel(
        IProductDirectoryService productDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<ProductCategoryEditDialog> editDialogFactory,
        Func<ProductCategoryStatusDialog> statusDialogFactory,
        Func<ProductCategoryDeleteDialog> deleteDialogFactory,
        WindowThemeManager themeManager)
    {
        this.productDirectoryService = productDirectoryService;
        this.sessionStore = sessionStore;
        this.editDialogFactory = editDialogFactory;
        this.statusDialogFactory = statusDialogFactory;
        this.deleteDialogFactory = deleteDialogFactory;
        this.themeManager = themeManager;

        // A null selection fails both the null check and the property patterns below, so the four
        // selection-based commands are disabled while nothing is selected.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedCategory is not null);
        // Activate is offered only for an inactive row and Deactivate only for an active one; both
        // run ChangeStatusAsync with the target state fixed here.
        ActivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(true, ct), () => SelectedCategory is { IsActive: false });
        DeactivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(false, ct), () => SelectedCategory is { IsActive: true });
        // Only a category no product uses can be deleted.
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedCategory is { ProductCount: 0 });
    }

    public ObservableCollection<ProductCategoryRow> Categories { get; } = [];

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand ActivateCommand { get; }

    public AsyncRelayCommand DeactivateCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public ProductCategoryRow? SelectedCategory
    {
        get => selectedCategory;
        set
        {
            // All four selection-based commands read the selected row, so each one is re-evaluated
            // on a change.
            if (SetProperty(ref selectedCategory, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool HasItems
    {
        get => hasItems;
        private set => SetProperty(ref hasItems, value);
    }

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Kategoriler yükleniyor...";
        try
        {
            // ConfigureAwait(true) keeps the continuation on the UI thread, which the bound
            // collection requires.
            var items = await productDirectoryService.ListCategoriesForAdminAsync(cancellationToken).ConfigureAwait(true);

            // Refresh replaces every row object, so the selection is restored by id.
            var previouslySelectedId = SelectedCategory?.CategoryId;
            // The old rows are dropped only after the service returned, so a failed load leaves
            // the previous list and selection in place.
            Categories.Clear();
            foreach (var item in items)
            {
                Categories.Add(item);
            }

            // An id that no longer exists yields null, which turns off the selection-based
            // commands through the setter.
            SelectedCategory = Categories.FirstOrDefault(c => c.CategoryId == previouslySelectedId);
            HasItems = Categories.Count > 0;
            // For example, 4 rows give "4 kategori.", and no rows give the empty-list text.
            StatusMessage = HasItems ? $"{Categories.Count} kategori." : "Henüz kategori yok.";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = editDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (ProductCategoryEditViewModel)dialog.DataContext;
        // Only the title and, for edit, the preloaded values tell the add use of this dialog apart
        // from the edit use.
        viewModel.DialogTitle = "Yeni Kategori";

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Kategori ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kategori oluşturuluyor...";
            // Unlike the status and delete calls, creation passes no acting user id.
            await productDirectoryService.CreateCategoryFullAsync(viewModel.ToRequest(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Kategori oluşturuldu.";
            // The reload replaces the success text with the count text, or with the error if
            // loading fails.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedCategory is null)
        {
            return;
        }

        // Captured before the dialog, so a reload meanwhile does not change which row is updated.
        var category = SelectedCategory;
        var dialog = editDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (ProductCategoryEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Kategoriyi Düzelt";
        // Fills the dialog from the captured row before it is shown, so editing starts from the
        // listed values.
        viewModel.LoadFrom(category);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Kategori düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kategori güncelleniyor...";
            // The id is parsed from the captured row's string CategoryId, not from whatever is
            // selected now.
            await productDirectoryService.UpdateCategoryAsync(Guid.Parse(category.CategoryId), viewModel.ToRequest(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Kategori güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        if (SelectedCategory is null)
        {
            return;
        }

        // Captured so that the check, the dialog and the service call all work on one row.
        var category = SelectedCategory;

        // The row may be stale by the time the command runs, so the state is checked again.
        if (category.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive ? "Bu kategori zaten aktif." : "Bu kategori zaten pasif.";
            return;
        }

        var dialog = statusDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        // The dialog receives the category name and the target direction; its reason and note are
        // read only after it returns true.
        var viewModel = (ProductCategoryStatusViewModel)dialog.DataContext;
        viewModel.CategoryName = category.Name;
        viewModel.TargetIsActive = targetIsActive;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "İşlem iptal edildi.";
            return;
        }

        try
        {
            // The progress and result texts follow the direction, so one method serves both
            // commands.
            StatusMessage = targetIsActive ? "Kategori aktif yapılıyor..." : "Kategori pasif yapılıyor...";
            // The reason and note come from the dialog after it validated them; an empty note is
            // sent as an empty string.
            await productDirectoryService.ChangeCategoryStatusAsync(
                Guid.Parse(category.CategoryId),
                targetIsActive,
                viewModel.SelectedReason.Value,
                viewModel.Note ?? string.Empty,
                CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);
            StatusMessage = targetIsActive ? "Kategori aktif yapıldı." : "Kategori pasif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedCategory is null)
        {
            return;
        }

        // Captured before the dialog, as in the other flows.
        var category = SelectedCategory;
        var dialog = deleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (ProductCategoryDeleteViewModel)dialog.DataContext;
        // Only the name goes to the confirmation dialog; the id stays in the captured row.
        viewModel.CategoryName = category.Name;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kategori siliniyor...";
            // Deletion sends the acting user's id together with the parsed category id.
            await productDirectoryService.DeleteCategoryAsync(Guid.Parse(category.CategoryId), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Kategori silindi.";
            // The deleted row's id is gone after the reload, so the selection becomes null.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// The acting user comes from the current session; when there is no session, Guid.Empty is
    /// passed on.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}
