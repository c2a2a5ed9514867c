using CytaVex.Authorization;
using CytaVex.Domain;

namespace CytaVex.Ai;

/// <summary>
/// The AI client's usage journal in <see cref="AiUsageLog"/>: one row per call, in the session's
/// company, and later the user's decision on what the call suggested. What
/// <see cref="AiUsageAppService"/> groups and purges.
/// </summary>
public class AiUsageLogService(IRepository<AiUsageLog, Guid> entries, IUnitOfWork unitOfWork) : IAiUsageLog
{
    public Guid Record(AiUsageEntry entry)
    {
        entries.Insert(new AiUsageLog
        {
            Id = entry.Id,
            CompanyId = AppSession.State.CompanyId,
            UserId = entry.UserId,
            Moment = entry.Moment,
            Purpose = entry.Purpose,
            InputTokens = entry.InputTokens,
            OutputTokens = entry.OutputTokens,
            Succeeded = entry.Succeeded,
        });
        unitOfWork.SaveChanges();
        return entry.Id;
    }

    public void SetDecision(Guid entryId, AiDecision decision)
    {
        if (entries.GetAll().FirstOrDefault(entry => entry.Id == entryId) is not { } row) return;
        // Both enums number the same decisions alike: pending, accepted, refused, modified.
        row.Decision = (AiSuggestionDecision)(int)decision;
        unitOfWork.SaveChanges();
    }
}
