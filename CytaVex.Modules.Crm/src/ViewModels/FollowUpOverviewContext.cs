/*
 * Holds one FollowUpDto in an immutable, positional, sealed record.
 */
using CytaVex.Crm.Dtos;

namespace CytaVex.Apps.Module.Crm.ViewModels
{
    public sealed record FollowUpOverviewContext(FollowUpDto FollowUp);
}
