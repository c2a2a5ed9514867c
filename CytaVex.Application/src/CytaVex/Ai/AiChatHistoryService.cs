/*
 * Stores and reads AI chat conversations for the signed-in user, where each session owns entries
 * kept in order by an integer rank. Methods that take a session or entry id check ownership
 * through Mine() and quietly return an empty list, Guid.Empty or nothing when the session is not
 * the user's. Each write method stages its changes on the repositories and commits them with one
 * SaveChangesAsync call.
 */
using CytaVex.Authorization;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Ai;

// Per-user chat history: sessions plus ordered entries, every query fenced to the current user.
public class AiChatHistoryService(
    IRepository<AiChatSession, Guid> sessions,
    IRepository<AiChatEntry, Guid> entries,
    IUnitOfWork unitOfWork) : IAiChatHistory
{
    /// <summary>
    /// With no user id the value falls back to 0, so every owned-session query then matches only
    /// sessions stored with UserId 0.
    /// </summary>
    private static long CurrentUserId => AppSession.State.UserId ?? 0;
    private IQueryable<AiChatSession> Mine() => sessions.GetAll().Where(session => session.UserId == CurrentUserId);

    /// <summary>
    /// Sessions come newest first, using creation time when a session has never been modified; the
    /// query returns plain columns and the DTOs are built afterwards in memory.
    /// </summary>
    public async Task<IReadOnlyList<ChatSessionDto>> SessionsAsync() =>
        (await Mine().OrderByDescending(session => session.LastModificationTime ?? session.CreationTime)
            .Select(session => new { session.Id, session.Title, Moment = session.LastModificationTime ?? session.CreationTime })
            .ToListAsync())
            .Select(session => new ChatSessionDto(session.Id, session.Title, session.Moment))
            .ToList();

    public async Task<IReadOnlyList<ChatEntryDto>> EntriesAsync(Guid sessionId)
    {
        if (!await Mine().AnyAsync(session => session.Id == sessionId)) return Array.Empty<ChatEntryDto>();
        var rows = await entries.GetAll().Where(entry => entry.SessionId == sessionId).OrderBy(entry => entry.Rank).ToListAsync();
        return rows.Select(entry => new ChatEntryDto(entry.IsUser, entry.Text, entry.Sources)
            { Id = entry.Id, ActionJson = entry.ActionJson, AttachmentName = entry.AttachmentName }).ToList();
    }

    public async Task<Guid> StartAsync(string title)
    {
        // Long titles are cut to fit: a 130-character title keeps its first 117 characters, loses
        // trailing spaces and gets an ellipsis, so it ends up at most 118 characters.
        var session = new AiChatSession { Id = Guid.NewGuid(), CompanyId = AppSession.State.CompanyId, UserId = CurrentUserId,
            Title = title.Length <= 120 ? title : title[..117].TrimEnd() + "…" };
        await sessions.InsertAsync(session);
        await unitOfWork.SaveChangesAsync();
        return session.Id;
    }

    public async Task<Guid> AppendAsync(Guid sessionId, bool isUser, string text, string? sources = null, string? actionJson = null, string? attachmentName = null)
    {
        var session = await Mine().FirstOrDefaultAsync(candidate => candidate.Id == sessionId);
        if (session is null) return default;
        // The cast to int? makes Max return null for a session with no entries, which becomes -1,
        // so the first entry gets rank 0 and the next one rank 1.
        var last = await entries.GetAll().Where(entry => entry.SessionId == sessionId).MaxAsync(entry => (int?)entry.Rank) ?? -1;
        var entry = new AiChatEntry
        {
            Id = Guid.NewGuid(), CompanyId = session.CompanyId, SessionId = sessionId, Rank = last + 1,
            IsUser = isUser, Text = text, Sources = sources, ActionJson = actionJson, AttachmentName = attachmentName,
        };
        await entries.InsertAsync(entry);
        await sessions.UpdateAsync(session); // bumps LastModificationTime so the sidebar re-sorts
        await unitOfWork.SaveChangesAsync();
        return entry.Id;
    }

    public async Task SettleActionAsync(Guid entryId)
    {
        var entry = await entries.GetAll().FirstOrDefaultAsync(candidate => candidate.Id == entryId);
        if (entry?.ActionJson is null) return;
        // The entry is loaded without a user filter, so ownership is checked through its session
        // before anything changes.
        if (!await Mine().AnyAsync(session => session.Id == entry.SessionId)) return;
        entry.ActionJson = null;
        await unitOfWork.SaveChangesAsync();
    }

    public async Task DeleteAsync(Guid sessionId)
    {
        var session = await Mine().FirstOrDefaultAsync(candidate => candidate.Id == sessionId);
        if (session is null) return;
        var rows = await entries.GetAll().Where(entry => entry.SessionId == sessionId).ToListAsync();
        // The entries are deleted before their session, and both deletes are committed together in
        // the save below.
        foreach (var entry in rows) await entries.DeleteAsync(entry);
        await sessions.DeleteAsync(session);
        await unitOfWork.SaveChangesAsync();
    }
}
