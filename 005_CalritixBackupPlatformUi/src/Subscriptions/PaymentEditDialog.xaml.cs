/*
 * Hosts the payment edit form next to a WebView2 preview that follows the view model's
 * PreviewSourcePath. The browser is initialised when the window loads, and preview changes are
 * ignored until that succeeds; a missing WebView2 runtime leaves the preview off while editing
 * still works. Browsing sets SelectedFilePath on the view model, and confirm closes with true only
 * after Validate passes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

/// <summary>
/// Edits a payment. The preview shows a newly picked file, or else the latest stored document the
/// caller downloaded before opening the dialog.
/// </summary>
public partial class PaymentEditDialog : ChromelessWindow
{
    private readonly PaymentEditViewModel viewModel;
    /// <summary>
    /// Set only after EnsureCoreWebView2Async completes; NavigatePreview checks it because
    /// CoreWebView2 cannot be used before then.
    /// </summary>
    private bool isWebViewReady;

    public PaymentEditDialog(PaymentEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        Loaded += OnLoaded;
        Closed += OnClosed;
        // Removed again in OnClosed, so the view model keeps no reference to the closed window
        // through this handler.
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            await Browser.EnsureCoreWebView2Async().ConfigureAwait(true);
            isWebViewReady = true;
            // Shows the path the view model already held, since changes raised before the browser
            // was ready were skipped.
            NavigatePreview();
        }
        catch (WebView2RuntimeNotFoundException)
        {
            // Edge WebView2 Runtime yok — önizleme kullanıma kapalı kalır, dosya yine de seçilebilir.
        }
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        viewModel.PropertyChanged -= OnViewModelPropertyChanged;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PaymentEditViewModel.PreviewSourcePath))
        {
            NavigatePreview();
        }
    }

    private void NavigatePreview()
    {
        if (!isWebViewReady)
        {
            return;
        }

        if (string.IsNullOrEmpty(viewModel.PreviewSourcePath))
        {
            // An empty path clears the previous document instead of leaving it on screen.
            Browser.CoreWebView2.Navigate("about:blank");
            return;
        }

        Browser.Source = new Uri(viewModel.PreviewSourcePath);
    }

    private void OnBrowseClick(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "Ödeme Belgesi Seç",
            Filter = "Belgeler (*.pdf;*.jpg;*.jpeg;*.png)|*.pdf;*.jpg;*.jpeg;*.png|Tüm dosyalar (*.*)|*.*",
            CheckFileExists = true
        };

        if (dialog.ShowDialog() == true)
        {
            viewModel.SelectedFilePath = dialog.FileName;
        }
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}
