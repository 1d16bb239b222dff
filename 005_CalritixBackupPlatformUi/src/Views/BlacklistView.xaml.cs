using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.ViewModels;
using Syncfusion.UI.Xaml.TreeGrid;
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Country blacklist — manage blocked ISO country codes for API access.
/// </summary>
public partial class BlacklistView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BlacklistView"/> class.
    /// </summary>
    public BlacklistView()
    {
        // Only loads the XAML; the blacklist data is supplied through an externally set
        // DataContext.
        InitializeComponent();
    }
}
