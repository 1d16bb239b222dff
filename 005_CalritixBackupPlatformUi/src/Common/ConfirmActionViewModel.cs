namespace Calritix.Backup.Platform.Ui.Common;

public sealed class ConfirmActionViewModel
{
    /// <summary>
    /// Both texts are required, so the object initializer must set them or the code does not
    /// compile.
    /// </summary>
    public required string HeaderText { get; set; }

    public required string BodyText { get; set; }

    public string ConfirmButtonText { get; set; } = "Onayla";
}
