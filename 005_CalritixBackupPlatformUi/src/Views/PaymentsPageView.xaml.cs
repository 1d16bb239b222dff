/*
 * Keeps a WebView2 browser showing whatever PreviewSourcePath the current PaymentsPageViewModel
 * holds. DataContextChanged swaps the PropertyChanged subscription to the new view model. Loaded
 * subscribes again and starts WebView2, and Unloaded unsubscribes. NavigatePreview is the single
 * place that navigates. It waits until both a view model exists and the browser is ready, so it
 * must be called again at each of those points.
 */
using Calritix.Backup.Platform.Ui.ViewModels;
using Microsoft.Web.WebView2.Core;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Plan and payment hub with package catalog and WebView2 markdown preview.
/// </summary>
public partial class PaymentsPageView : UserControl
{
    private PaymentsPageViewModel? viewModel;
    /// <summary>
    /// Becomes true only after EnsureCoreWebView2Async completes, because CoreWebView2 cannot be
    /// used before then.
    /// </summary>
    private bool isWebViewReady;

    /// <summary>
    /// Initializes a new instance of the <see cref="PaymentsPageView"/> class.
    /// </summary>
    public PaymentsPageView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        DataContextChanged += OnDataContextChanged;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (viewModel is not null)
        {
            // Removing before adding keeps exactly one subscription, even if DataContextChanged
            // already attached it or Loaded fires again.
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        // If the WebView2 runtime is missing, the exception is swallowed and isWebViewReady stays
        // false, so NavigatePreview never navigates.
        try
        {
            await Browser.EnsureCoreWebView2Async().ConfigureAwait(true);
            isWebViewReady = true;
            NavigatePreview();
        }
        catch (WebView2RuntimeNotFoundException)
        {
        }
    }

    /// <summary>
    /// The view model handler is removed on unload and attached again on the next Loaded or when
    /// the DataContext changes.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (viewModel is not null)
        {
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (viewModel is not null)
        {
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        viewModel = e.NewValue as PaymentsPageViewModel;
        if (viewModel is not null)
        {
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        // Before Loaded has initialized the browser this returns at once, and OnLoaded navigates
        // later.
        NavigatePreview();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PaymentsPageViewModel.PreviewSourcePath))
        {
            NavigatePreview();
        }
    }

    private void NavigatePreview()
    {
        if (!isWebViewReady || viewModel is null)
        {
            return;
        }

        if (string.IsNullOrEmpty(viewModel.PreviewSourcePath))
        {
            // An empty path clears any earlier page instead of leaving it visible.
            Browser.CoreWebView2.Navigate("about:blank");
            return;
        }

        Browser.Source = new Uri(viewModel.PreviewSourcePath);
    }
}
