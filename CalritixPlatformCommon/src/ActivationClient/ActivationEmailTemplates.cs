namespace Calritix.Platform.ActivationClient;

/// <summary>
/// Pieces shared by the activation and notification e-mails.
/// </summary>
public static class ActivationEmailTemplates
{
    /// <summary>
    /// The Calritix logo as a data URI for mails sent without a logo file. The logo image is not in
    /// this repository, so this is a blank (transparent 1x1 PNG) placeholder of the same form.
    /// </summary>
    public const string EmbeddedLogoDataUri =
        "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=";
}
