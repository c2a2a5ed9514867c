namespace CytaVex.Ai;

using System.Text.Json;

/// <summary>
/// Document
/// attached
/// to a
/// chat message
/// — the
/// original bytes plus the reading of them.
/// </summary>
public sealed record AiAttachedDocument(
    Guid FileId,
    string Name,
    string MediaType,
    byte[] Content,
    DocumentUnderstanding Reading);
