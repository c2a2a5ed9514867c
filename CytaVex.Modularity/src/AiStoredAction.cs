namespace CytaVex.Modularity;

using System.Text.Json;

/// <summary>What the assistant remembers from one answer so a confirmation can return
/// here verbatim. A shared record rather than a private type in each module, because
/// the module that proposes an action is not always the one that confirms it.</summary>
public sealed record AiStoredAction(
    string Tool,
    Dictionary<string, string> Arguments,
    string Summary)
{
    /// <summary>Canonical wording for the remembered action. Everything round-trips
    /// through it: what is put in is what comes back out, with no second place where
    /// the format could drift.</summary>
    public string ToJson() => JsonSerializer.Serialize(this);

    /// <summary>The remembered action, or <c>null</c> when there is none to recall.
    /// Anything malformed counts as nothing remembered, not as an error.</summary>
    public static AiStoredAction? FromJson(string? json)
    {
        // Null, empty and whitespace-only text all mean nothing was remembered. Null is turned
        // away here because the serializer would throw on it rather than return null.
        if (string.IsNullOrWhiteSpace(json)) return null;
        // Only JsonException is caught. The literal "null" deserializes to null, so it also reads
        // as nothing remembered.
        try { return JsonSerializer.Deserialize<AiStoredAction>(json); }
        catch (JsonException) { return null; }
    }
}
