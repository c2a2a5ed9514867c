namespace CytaVex.Print.Documents;
/// <summary>Durable contract between a document rule, its form fields and its generated output.</summary>
public sealed record DocumentDefinition(string Key, PageGeometry Page, IReadOnlyList<string> RequiredFields)
{
    public string Module { get; init; } = string.Empty;
    public Typeface Typeface { get; init; }
    /// <summary>Configuration permission scope. Business permissions remain entirely in module policies.</summary>
    public string RequiredPermission { get; init; } = string.Empty;
    /// <summary>Whether company letterhead may be decorative. Identity and addresses remain normal text.</summary>
    public bool Letterhead { get; init; } = true;
    /// <summary>
    /// Set only through the For factories. A definition built with the constructor keeps
    /// typeof(object).
    /// </summary>
    public Type ModelType { get; private init; } = typeof(object);

    public static DocumentDefinition For<TModel>(string key, PageGeometry page, IReadOnlyList<string> requiredFields) =>
        For(typeof(TModel), key, page, requiredFields);

    /// <summary>
    /// The generic overload forwards here, so both paths give the same definition.
    /// </summary>
    public static DocumentDefinition For(Type modelType, string key, PageGeometry page, IReadOnlyList<string> requiredFields) =>
        new(key, page, requiredFields) { ModelType = modelType };
}
