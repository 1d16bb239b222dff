using Calritix.Backup.Platform.Ui.ViewModels;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Admin — Virtual POS providers and transaction log.
/// </summary>
public partial class PaymentGatewayView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PaymentGatewayView"/> class.
    /// </summary>
    public PaymentGatewayView()
    {
        // Only loads the XAML; the providers and log come from a DataContext assigned elsewhere.
        InitializeComponent();
    }
}
