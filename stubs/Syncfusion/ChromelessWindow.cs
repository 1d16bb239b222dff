// Stand-in for Syncfusion.Windows.Shared.ChromelessWindow (Syncfusion.Shared.WPF), which no registry
// serves here. The console only derives its windows and dialogs from it; the real window draws its
// own title bar, this one is a plain WPF Window.
using System.Windows;

namespace Syncfusion.Windows.Shared;

/// <summary>
/// Base class of the console's windows and dialogs; behaves as a standard <see cref="Window"/>.
/// </summary>
public class ChromelessWindow : Window
{
}
