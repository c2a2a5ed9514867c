using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Crm;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Crm;

/// <summary>
/// The ui for campaigns — what the journal needs to show one and open it
/// (<see cref="IEntityUiProvider"/>).
/// </summary>
public class CampaignUiProvider : IEntityUiProvider
{
    /// <summary>The entity symbol of the campaigns.</summary>
    public const string Campaign = "campaign";

    private readonly ICampaignAppService _campaigns;

    /// <summary>Builds the provider over the campaigns.</summary>
    public CampaignUiProvider(ICampaignAppService campaigns)
    {
        _campaigns = campaigns;
    }

    /// <inheritdoc />
    public IReadOnlyCollection<string> EntityTypes { get; } = new[] { Campaign };

    /// <summary>A campaign's journal is the one of its send.</summary>
    public string? JournalEntityNameOf(string entityType) => nameof(EmailCampaign);

    /// <summary>Re-opens the detail screen of a campaign.</summary>
    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var campaign = await _campaigns.GetAsync(entity.Id);
        // A campaign that no longer exists opens nothing, and the journal gets null back.
        if (campaign is null)
        {
            return null;
        }

        // The view model comes from the application service provider. Its context is built from
        // the loaded campaign's id, not from the journal reference.
        var viewModel = (CampaignOverviewViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(CampaignOverviewViewModel),
            new object[] { new CampaignOverviewContext(campaign.Id, null) });
        return await SlidingContentService.Instance.OpenSlidingContentAsync<CampaignOverviewViewModel>(viewModel, false, false, true, true);
    }
}
