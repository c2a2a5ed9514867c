using System;
using System.Threading.Tasks;
using CytaVex.Crm.Dtos;

namespace CytaVex.Crm;

/// <summary>
/// Creates the pages that Crm cannot reference directly; the application shell provides them.
/// </summary>
public interface IPartyActivityHost
{
    /// <summary>The person's activity list.</summary>
    object CreateActivityViewModel(PartyRef party);

    /// <summary>
    /// A registered subject's own activity list.
    /// </summary>
    object CreateSubjectActivityViewModel(ActivitySubjectType subjectType, Guid subjectId);

    /// <summary>The client card's matching page.</summary>
    object CreateMatchingViewModel(Guid clientId);

    /// <summary>The client card's deals page.</summary>
    object CreateClientDealsViewModel(Guid clientId);

    /// <summary>The property card's leads page.</summary>
    object CreatePropertyLeadsViewModel(PropertyKind kind, Guid propertyId);

    /// <summary>
    /// Opens the deal editor as a dialog, optionally preset to a client. True when a deal was saved.
    /// </summary>
    Task<bool> OpenDealEditorAsync(Guid? presetClientId = null, DealDto? edit = null);
}
