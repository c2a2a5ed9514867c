/*
 * Declares email campaign management, from saving and listing recipients through sending,
 * duplicating and retrying failed sends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CytaVex.Crm;

public interface ICampaignAppService
{
    Task<List<EmailCampaignDto>> GetAllAsync();

    Task<EmailCampaignDto> GetAsync(Guid id);

    Task<EmailCampaignDto> SaveAsync(SaveCampaignDto input);

    Task DeleteAsync(Guid id);

    Task<List<CampaignRecipientDto>> GetRecipientsAsync(Guid campaignId);

    /// <summary>
    /// The caller may pass an IProgress to receive CampaignProgressDto reports and a token to
    /// cancel.
    /// </summary>
    Task<EmailCampaignDto> SendAsync(Guid campaignId, IProgress<CampaignProgressDto>? progress = null, CancellationToken cancellation = default);

    Task<EmailCampaignDto> DuplicateAsync(Guid campaignId);

    Task<EmailCampaignDto> RetryFailedAsync(Guid campaignId);
}
