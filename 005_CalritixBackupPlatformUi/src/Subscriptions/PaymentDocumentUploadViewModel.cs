using System.Collections.Generic;
using System.IO;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

/// <summary>
/// Picks a file and its document type for uploading to an existing payment.
/// </summary>
public sealed class PaymentDocumentUploadViewModel : ViewModelBase
{
    /// <summary>
    /// The same types and labels as PaymentDocumentRow.DocumentTypeText.
    /// </summary>
    public IReadOnlyList<PaymentDocumentTypeOption> DocumentTypeOptions { get; } = new[]
    {
        new PaymentDocumentTypeOption("Receipt", "Dekont"),
        new PaymentDocumentTypeOption("Invoice", "Fatura"),
        new PaymentDocumentTypeOption("Voucher", "Makbuz"),
        new PaymentDocumentTypeOption("Other", "Diğer"),
    };

    public PaymentDocumentUploadViewModel()
    {
        // A receipt is the usual upload, so it is preselected.
        selectedDocumentType = DocumentTypeOptions[0];
    }

    private PaymentDocumentTypeOption selectedDocumentType;

    /// <summary>
    /// A null from the bound list keeps the current type, so the value is never null.
    /// </summary>
    public PaymentDocumentTypeOption SelectedDocumentType
    {
        get => selectedDocumentType;
        set => SetProperty(ref selectedDocumentType, value ?? selectedDocumentType);
    }

    private string? selectedFilePath;
    public string? SelectedFilePath
    {
        get => selectedFilePath;
        set
        {
            if (SetProperty(ref selectedFilePath, value))
            {
                OnPropertyChanged(nameof(SelectedFileName));
                ValidationMessage = null;
            }
        }
    }

    public string SelectedFileName => string.IsNullOrEmpty(SelectedFilePath) ? "Belge seçilmedi." : Path.GetFileName(SelectedFilePath);

    private string? validationMessage;
    public string? ValidationMessage
    {
        get => validationMessage;
        private set { if (SetProperty(ref validationMessage, value)) OnPropertyChanged(nameof(HasValidationMessage)); }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    /// <summary>
    /// The dialog closes with true only once a file is chosen.
    /// </summary>
    public bool Validate()
    {
        if (string.IsNullOrEmpty(SelectedFilePath))
        {
            ValidationMessage = "Yüklenecek bir belge seçilmelidir.";
            return false;
        }

        ValidationMessage = null;
        return true;
    }
}
