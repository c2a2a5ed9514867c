namespace CytaVex.Print.Documents;

/// <summary>
/// A label / value pair shown in a document, with the key the label was resolved from.
/// </summary>
public sealed record DocumentLine(string LabelKey, string Label, string Value);
