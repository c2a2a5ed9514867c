
/*
 * Pairs a document key with its model type and page geometry. NameKey turns "delivery-note" into
 * "subject_delivery_note".
 */
namespace CytaVex.Print.Documents;

public sealed record DocumentSubject(string Key, Type ModelType, PageGeometry Page) {
    public string NameKey => "subject_" + Key.Replace('-', '_');
    public string Module { get; init; } = string.Empty;

    public static DocumentSubject For<TModel>(string key, PageGeometry page) =>
        new(key, typeof(TModel), page);
}
