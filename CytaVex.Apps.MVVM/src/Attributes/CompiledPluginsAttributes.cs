namespace CytaVex.Apps.MVVM.CompiledPlugins.Attributes;

/// <summary>
/// Marks a view whose bindings are built in code against <typeparamref name="TViewModel"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class DataBindAttribute<TViewModel> : Attribute
{
    public Type ViewModelType => typeof(TViewModel);
}

/// <summary>
/// Marks a view whose texts are bound again when the language changes; <see cref="ValueName"/>
/// names the member that holds the language-dependent value.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class LanguageRebindAttribute : Attribute
{
    public string ValueName { get; set; }
}
