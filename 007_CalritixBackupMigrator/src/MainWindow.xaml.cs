using System;
using Calritix.Backup.Migrator.Migration;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace Calritix.Backup.Migrator;

/// <summary>
/// Tasima aracinin ana penceresi: <see cref="MainViewModel"/>'i DataContext yapar, yeni kopyalama
/// satiri eklenince listeyi en sona kaydirir ve islem surerken kapatmaya karsi uyarir.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>Bu pencerenin gosterdigi view model.</summary>
    private readonly MainViewModel viewModel;

    /// <summary>
    /// Pencereyi kurar, view model'i baglar ve kopyalama listesi ile kapatma olaylarina abone olur.
    /// </summary>
    /// <param name="viewModel">Pencerenin gosterecegi view model.</param>
    public MainWindow(MainViewModel viewModel)
    {
        // The view model is kept in a field because the closing handler reads IsBusy later.
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        // Yeni kopyalama satiri eklenince liste en sona kaydirilir.
        viewModel.CopyLogEntries.CollectionChanged += OnCopyLogEntriesChanged;
        // Islem devam ederken kapatma denemesi kullaniciya sorulur.
        Closing += OnWindowClosing;
    }

    /// <summary>
    /// Yalniz yeni kayit eklendiginde (<see cref="NotifyCollectionChangedAction.Add"/>) ListBox'i son
    /// ogeye kaydirir; kaydirma <see cref="System.Windows.Threading.DispatcherPriority.Background"/>
    /// onceligiyle yapilir.
    /// </summary>
    private void OnCopyLogEntriesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Only additions scroll the list; removals and resets leave the scroll position as it is.
        if (e.Action == NotifyCollectionChangedAction.Add)
        {
            // The call is deferred at Background priority so the ListBox has generated the new
            // item before it is scrolled into view.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new System.Action(() =>
                {
                    // The list may be empty again by the time the deferred call runs, so the count
                    // is checked here.
                    if (CopyLogListBox.Items.Count > 0)
                    {
                        CopyLogListBox.ScrollIntoView(CopyLogListBox.Items[CopyLogListBox.Items.Count - 1]);
                    }
                }));
        }
    }

    /// <summary>
    /// <see cref="MainViewModel.IsBusy"/> surerken kullanici kapatmaya calisirsa evet/hayir sorar;
    /// "Evet" disindaki her cevapta kapatma iptal edilir.
    /// </summary>
    private void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        // When nothing is running, closing goes ahead with no prompt.
        if (!viewModel.IsBusy)
        {
            return;
        }

        // No is the default button, so pressing Enter does not interrupt the running work.
        var answer = MessageBox.Show(
            "Bir islem (tasima/yukleme) hala devam ediyor." + Environment.NewLine + "Simdi cikarsan islem YARIDA KESILECEK." + Environment.NewLine + Environment.NewLine + "Yine de cikmak istiyor musun?",
            "Islem devam ediyor",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning,
            MessageBoxResult.No);

        if (answer != MessageBoxResult.Yes)
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// "Katalogu Düzenle" düğmesi: <see cref="CatalogEditorWindow"/>'u bu pencere sahibiyle modal açar;
    /// kaydedildiyse uyum önizlemesini yeniden hesaplatır (<see cref="MainViewModel.RefreshCatalogMatch"/>).
    /// </summary>
    private void OnEditCatalogClick(object sender, RoutedEventArgs e)
    {
        // A new editor view model reloads the catalog from disk each time, so edits left unsaved
        // in an earlier session are discarded.
        var editorViewModel = new CatalogEditorViewModel();
        var editorWindow = new CatalogEditorWindow(editorViewModel) { Owner = this };
        editorWindow.ShowDialog();

        // The match preview is refreshed only after a save; closing without saving keeps the
        // current preview.
        if (editorViewModel.Saved)
        {
            viewModel.RefreshCatalogMatch();
        }
    }
}
