using System.Runtime.InteropServices;
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

/// <summary>
/// Shows a subscription's tenant and subscription activation keys masked, copies either one to the
/// clipboard and sends both to the tenant by e-mail through the view model's SendCommand.
/// </summary>
public partial class SubscriptionActivationKeysGeneratedDialog : ChromelessWindow
{
    private readonly SubscriptionActivationKeysGeneratedViewModel viewModel;

    public SubscriptionActivationKeysGeneratedDialog(SubscriptionActivationKeysGeneratedViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        // The caller sets the subscription id after construction, so the keys are requested once
        // the window is shown. ConfigureAwait(true) keeps the bound updates on the UI thread.
        Loaded += async (_, _) => await viewModel.LoadKeysAsync().ConfigureAwait(true);
    }

    private void OnCopyTenantKeyClick(object sender, RoutedEventArgs e)
    {
        viewModel.TenantKeyCopyStatusMessage = CopyToClipboard(viewModel.TenantActivationKey);
    }

    private void OnCopySubscriptionKeyClick(object sender, RoutedEventArgs e)
    {
        viewModel.SubscriptionKeyCopyStatusMessage = CopyToClipboard(viewModel.SubscriptionActivationKey);
    }

    /// <summary>
    /// Returns the status text shown next to the key; another program holding the clipboard makes
    /// the copy fail with an ExternalException.
    /// </summary>
    private static string CopyToClipboard(string key)
    {
        try
        {
            Clipboard.SetText(key);
            return "Panoya kopyalandı.";
        }
        catch (ExternalException)
        {
            return "Panoya kopyalanamadı, tekrar deneyin.";
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
