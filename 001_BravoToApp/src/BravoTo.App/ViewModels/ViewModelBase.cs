/*
 * Base for view models: SetProperty assigns a backing field and raises PropertyChanged only when
 * the value differs by default equality. Derived classes can intercept every notification by
 * overriding OnPropertyChangedCore.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BravoTo.App.ViewModels;

/// <summary>INotifyPropertyChanged tabanı: SetProperty değer değiştiyse bildirir ve true döner.</summary>
public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(name);
        return true;
    }

    /// <summary>
    /// A null name becomes an empty string, which WPF binding treats as all properties changed.
    /// </summary>
    protected void OnPropertyChanged(string? propertyName) => OnPropertyChangedCore(propertyName ?? string.Empty);

    protected virtual void OnPropertyChangedCore(string propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
