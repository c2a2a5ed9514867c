namespace CytaVex.Apps.MVVM.Extensions;

/// <summary>
/// Marks a view as the host of <see cref="ViewModelType"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ViewModelHostAttribute(Type viewModelType) : Attribute
{
    public Type ViewModelType { get; } = viewModelType;
}
