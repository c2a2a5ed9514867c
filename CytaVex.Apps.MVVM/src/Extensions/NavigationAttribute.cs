namespace CytaVex.Apps.MVVM.Extensions;

/// <summary>
/// Marks a page as the target of the navigation key <see cref="Key"/>; <see cref="DefaultValue"/>
/// marks the page a module opens on.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class NavigationAttribute : Attribute
{
    public string Key { get; set; }

    public bool DefaultValue { get; set; }
}
