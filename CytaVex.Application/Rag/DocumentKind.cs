namespace CytaVex.Rag;

/// <summary>What a document is, as its text tells it.</summary>
public enum DocumentKind
{
    Invoice,
    Quote,
    Receipt,
    Contract,
    IdentityDocument,
    Sheet,
}
