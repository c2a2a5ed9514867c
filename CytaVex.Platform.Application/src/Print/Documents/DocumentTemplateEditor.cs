using Mapster;

namespace CytaVex.Print.Documents;

/// Document template assembled for the editor of a document type.
public sealed record DocumentTemplateEditor(
    string Key,
    string Body,
    bool IsCustomised,
    IReadOnlyList<DocumentTagGroup> Tags,
    IReadOnlyDictionary<string, string> TagNames,
    IReadOnlyList<string> RequiredFields,
    IReadOnlyList<string> Images,
    IReadOnlyList<DocumentBlock> Blocks,
    string? Page = null,
    string Module = "",
    bool Letterhead = true);
