namespace CytaVex.Apps.MVVM.Attributes;

/// <summary>
/// Marks a view as the view of <see cref="ViewModelType"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class RegisterViewAttribute(Type viewModelType) : Attribute
{
    public Type ViewModelType { get; } = viewModelType;
}

/// <summary>
/// Marks a view as the view of <see cref="ViewModelType"/>; the older name of
/// <see cref="RegisterViewAttribute"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class RennovoViewAttribute(Type viewModelType) : Attribute
{
    public Type ViewModelType { get; } = viewModelType;
}
