using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Crm;

/// <summary>
/// CRM reporting: where leads come from, why deals are lost, how fast contacts and deals are
/// worked, how deals move through the stages, and what each agent is doing.
/// </summary>
public interface ICrmReportingAppService
{
    /// <summary>
    /// Lead source against what those leads became — count, share, revenue and deal
    /// conversion per source.
    /// </summary>
    Task<List<SourcePerformanceDto>> GetSourcePerformanceAsync();

    /// <summary>Lost deals and lost contacts by reason.</summary>
    Task<List<LossReasonDto>> GetLossReasonsAsync();

    /// <summary>How quickly new contacts and deals are first worked, in hours.</summary>
    Task<FirstResponseDto> GetFirstResponseAsync(DateTime? from = null, DateTime? to = null);

    /// <summary>Viewings held and their results.</summary>
    Task<ViewingReportDto> GetViewingReportAsync(DateTime? from = null, DateTime? to = null);

    /// <summary>Of the deals that reached each stage, how many reached the next one.</summary>
    Task<List<StageConversionDto>> GetStageConversionAsync();

    /// <summary>What each person did, and whether what they did got closed out or let expire.</summary>
    Task<List<AgentActivityDto>> GetAgentActivityAsync(DateTime? from = null, DateTime? to = null);
}
