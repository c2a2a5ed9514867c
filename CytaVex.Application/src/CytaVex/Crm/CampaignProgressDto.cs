/*
 * Holds progress as two counts, how many are done out of the total.
 */
namespace CytaVex.Crm;

public sealed record CampaignProgressDto(int Done, int Total);
