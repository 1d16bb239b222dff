/*
 * Lets staff pick a file to upload as a payment document. The browse handler writes the chosen
 * path into the view model, and confirm closes the dialog with true only after the view model's
 * Validate accepts the selection.
 */
using System.Windows;
using Microsoft.Win32;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class PaymentDocumentUploadDialog : ChromelessWindow
{
    private readonly PaymentDocumentUploadViewModel viewModel;

    public PaymentDocumentUploadDialog(PaymentDocumentUploadViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnBrowseClick(object sender, RoutedEventArgs e)
    {
        // CheckFileExists makes the picker refuse a typed name of a missing file; the filter
        // offers PDF and common image types first but still allows any file.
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
        // Without a file the dialog stays open and shows the validation message.
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}
