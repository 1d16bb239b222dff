/*
 * Builds the app icon image once and caches it in a static field, which later calls return.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Calritix.Backup.Platform.Ui.Shell;

/// <summary>
/// Decodes the app icon and returns its largest pixel frame.
/// </summary>
public static class AppIconImageSource
{
    private static ImageSource? largeFrame;

    public static ImageSource Large()
    {
        if (largeFrame is not null)
        {
            return largeFrame;
        }

        Uri iconUri = new("pack://application:,,,/Resources/Icons/appico.ico", UriKind.Absolute);
        // Ordering by PixelWidth descending picks, for example, a 256-pixel frame over 48 and 16.
        BitmapFrame? frame = new IconBitmapDecoder(iconUri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad)
            .Frames
            .OrderByDescending(frame => frame.PixelWidth)
            .FirstOrDefault();

        // If the icon yields no frames, the whole .ico is loaded as a BitmapImage instead.
        largeFrame = frame is not null ? frame : new BitmapImage(iconUri);
        return largeFrame;
    }
}
