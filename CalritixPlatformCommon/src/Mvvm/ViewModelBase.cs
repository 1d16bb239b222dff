using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calritix.Platform.Common.Mvvm;

/// <summary>
/// Base of the view models and bindable rows: raises PropertyChanged for the bindings.
/// </summary>
public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Stores value in field and raises PropertyChanged, but only when the value differs under the
    /// type's default equality. Returns whether it changed, so callers can react to real changes
    /// only. The name defaults to the calling property.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Raises PropertyChanged for propertyName, typically a computed property that depends on one
    /// just set.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
