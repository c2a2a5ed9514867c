namespace CytaVex.Ai;

/// <summary>
/// One question to a provider: what it is for, the named fields that travel with it (and nothing
/// else), the record it concerns, the model asked for, and the files to read.
/// </summary>
/// <param name="Purpose">What the call is for, in one phrase; it is what the usage log counts.</param>
/// <param name="Fields">The fields sent, by name. Nothing outside them leaves the machine.</param>
/// <param name="OwnerType">The kind of record the call is about ("deal", "file"…), or null.</param>
/// <param name="OwnerId">That record's id, or null.</param>
/// <param name="Model">The model asked for; null leaves the choice to the provider.</param>
/// <param name="Attachments">Files read along with the fields, or null.</param>
public sealed record AiRequest(
    string Purpose,
    IReadOnlyDictionary<string, string> Fields,
    string? OwnerType = null,
    Guid? OwnerId = null,
    string? Model = null,
    IReadOnlyList<AiAttachment>? Attachments = null)
{
    /// <summary>The same request, written with the purpose as a query.</summary>
    public AiRequest(IReadOnlyDictionary<string, string> Fields, string Query, string? Model)
        : this(Query, Fields, null, null, Model)
    {
    }

    /// <summary>The same request, written with the fields as facts.</summary>
    public AiRequest(IReadOnlyDictionary<string, string> Facts, string Purpose, string? OwnerType, Guid? OwnerId, string? Model)
        : this(Purpose, Facts, OwnerType, OwnerId, Model)
    {
    }

    /// <summary>The same request, written with the fields as inputs and the owner as the output's name.</summary>
    public AiRequest(IReadOnlyDictionary<string, string> Inputs, string Purpose, string? OutputName, string? Model,
        IReadOnlyList<AiAttachment>? Attachments)
        : this(Purpose, Inputs, OutputName, null, Model, Attachments)
    {
    }
}

/// <summary>A file sent with a request, as its media type and its bytes in base 64.</summary>
public sealed record AiAttachment(string MediaType, string Base64)
{
    /// <summary>A PDF goes out as a document; anything else as an image.</summary>
    public bool IsPdf => string.Equals(MediaType, "application/pdf", StringComparison.OrdinalIgnoreCase);

    /// <summary>The bytes themselves, decoded again.</summary>
    public byte[] Content => Convert.FromBase64String(Base64);

    public static AiAttachment FromBytes(string mediaType, byte[] content) => new(mediaType, Convert.ToBase64String(content));
}

/// <summary>
/// A document the user attached to the conversation, as the attachment tools open it: the
/// arguments name the stored file, which is loaded and read once.
/// </summary>
public static class AiAttachments
{
    /// <summary>The formats the assistant reads: PDF and the two picture formats the chat accepts.</summary>
    public static bool IsReadable(string? mediaType) =>
        mediaType?.Trim().ToLowerInvariant() is "application/pdf" or "image/jpeg" or "image/png";

    /// <summary>
    /// Loads the file the arguments name and reads it. Null when the arguments name no file, the
    /// format is not readable, or the file has no content.
    /// </summary>
    public static async Task<AiAttachedDocument?> OpenAsync(
        IReadOnlyDictionary<string, string?> arguments,
        Func<Guid, Task<byte[]?>> load,
        IDocumentUnderstanding reader,
        CancellationToken cancellationToken = default)
    {
        if (!arguments.TryGetValue(Modularity.AiAttachmentArguments.FileId, out var id) || !Guid.TryParse(id, out var fileId))
            return null;
        var mediaType = arguments.GetValueOrDefault(Modularity.AiAttachmentArguments.MediaType);
        if (!IsReadable(mediaType))
            return null;

        var content = await load(fileId);
        if (content is not { Length: > 0 })
            return null;

        var name = arguments.GetValueOrDefault(Modularity.AiAttachmentArguments.FileName) ?? string.Empty;
        var reading = await reader.ReadAsync(content, mediaType!, name, cancellationToken);
        return new AiAttachedDocument(fileId, name, mediaType!, content, reading);
    }
}
