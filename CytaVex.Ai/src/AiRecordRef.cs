namespace CytaVex.Ai;

/// <summary>The record a conversation is held about: its kind, its id, and the title it shows.</summary>
public sealed record AiRecordRef(string Kind, Guid Id, string Title);

/// <summary>A file the user picked for the next question: its name, its bytes and its media type.</summary>
public sealed record ChatAttachment(string Name, byte[] Content, string MediaType);
