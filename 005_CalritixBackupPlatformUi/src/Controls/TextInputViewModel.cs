/*
 * Holds one text value for the input dialog and checks that it is not blank. Each change to Text
 * and each Validate call set ValidationMessage and IsValid together.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Controls;

public sealed class TextInputViewModel : ViewModelBase
{
    private string text = string.Empty;
    private string? validationMessage;
    /// <summary>
    /// No constructor check runs, so a fresh model has IsValid false and no message until Text
    /// changes or Validate is called.
    /// </summary>
    private bool isValid;

    /// <summary>
    /// WindowTitle and Label raise no change notification, so set them before the dialog binds.
    /// </summary>
    public string WindowTitle { get; set; } = "Değer Girin";

    public string Label { get; set; } = "Değer";

    public string Text
    {
        get => text;
        set
        {
            if (SetProperty(ref text, value))
                Revalidate();
        }
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        private set
        {
            if (SetProperty(ref validationMessage, value))
                OnPropertyChanged(nameof(HasValidationMessage));
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // Example: Text "   " is whitespace only, giving the "Boş bırakılamaz." message and
        // IsValid false.
        if (string.IsNullOrWhiteSpace(Text))
        {
            ValidationMessage = "Boş bırakılamaz.";
            IsValid = false;
            return;
        }

        ValidationMessage = null;
        IsValid = true;
    }
}
