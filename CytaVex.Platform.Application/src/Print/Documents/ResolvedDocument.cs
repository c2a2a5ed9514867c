namespace CytaVex.Print.Documents;

/// <summary>
/// Internal resolution unit combining a document definition with its origin.
/// </summary>
internal sealed record ResolvedDocument(DocumentDefinition Definition, bool IsOwn = false);
