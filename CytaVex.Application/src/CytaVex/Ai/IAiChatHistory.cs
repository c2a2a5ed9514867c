/*
 * StartAsync returns a session id. AppendAsync adds a user or assistant message to that session
 * and returns an entry id, which SettleActionAsync then takes.
 */
namespace CytaVex.Ai;

/// <summary>Historique des conversations avec l'assistant.</summary>
public interface IAiChatHistory
{
    Task<IReadOnlyList<ChatSessionDto>> SessionsAsync();

    Task<IReadOnlyList<ChatEntryDto>> EntriesAsync(Guid sessionId);

    Task<Guid> StartAsync(string title);

    Task<Guid> AppendAsync(Guid sessionId, bool isUser, string text, string? sources = null, string? actionJson = null, string? attachmentName = null);

    Task SettleActionAsync(Guid entryId);

    Task DeleteAsync(Guid sessionId);
}
