/*
 * Builds CRM screens for callers outside this module through
 * ApplicationServiceProvider.CreateInstance, passing each view model its constructor argument and
 * returning it as object so callers never reference the concrete types. The compose path maps an
 * EntityRef to a client or supplier PartyRef, creates the activity view model with its composer
 * already open, and shows it in a sliding panel. The open methods report true only when the
 * sliding content service returns a non-null result.
 */
using System;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Domain;
using CytaVex.Modularity;
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;

namespace CytaVex.Apps.Module.Crm.Services;

/// <summary>
/// CRM party screens, composed for other modules.
/// </summary>
public sealed class PartyActivityHost : IPartyActivityHost, IInteractionComposer
{
    /// <summary>
    /// Nothing is opened when the subject is neither a client nor a supplier. The composer flag is
    /// set before opening, so the panel appears with the composer showing.
    /// </summary>
    public async Task<bool> ComposeAsync(EntityRef subject)
    {
        var party = PartyOf(subject);
        if (party is not { } value)
            return false;

        // This cast relies on CreateActivityViewModel producing a PartyActivityViewModel.
        var viewModel = (PartyActivityViewModel)CreateActivityViewModel(value);
        viewModel.IsComposerOpen = true;

        return await SlidingContentService.Instance.OpenSlidingContentAsync<PartyActivityViewModel>(viewModel) is not null;
    }

    /// <summary>
    /// Uses the same mapping as ComposeAsync, so this is true exactly when ComposeAsync gets past
    /// its first check.
    /// </summary>
    public bool CanCompose(EntityRef subject) => PartyOf(subject) is not null;

    /// <summary>
    /// Matching ignores surrounding spaces and case, so " Client " maps to a client. A null
    /// EntityType falls through to null.
    /// </summary>
    private static PartyRef? PartyOf(EntityRef subject) => subject.EntityType?.Trim().ToLowerInvariant() switch
    {
        "client" => PartyRef.Client(subject.Id),
        "supplier" => PartyRef.Supplier(subject.Id),
        _ => null,
    };

    public object CreateActivityViewModel(PartyRef party)
        => ApplicationServiceProvider.CreateInstance(typeof(PartyActivityViewModel), party);

    public object CreateSubjectActivityViewModel(ActivitySubjectType subjectType, Guid subjectId)
        => ApplicationServiceProvider.CreateInstance(
            typeof(SubjectActivityViewModel), new SubjectActivityContext(subjectType, subjectId));

    public object CreateMatchingViewModel(Guid clientId)
        => ApplicationServiceProvider.CreateInstance(typeof(ClientMatchingViewModel), clientId);

    public object CreateClientDealsViewModel(Guid clientId)
        => ApplicationServiceProvider.CreateInstance(typeof(ClientDealsViewModel), clientId);

    public object CreatePropertyLeadsViewModel(PropertyKind kind, Guid propertyId)
        => ApplicationServiceProvider.CreateInstance(typeof(PropertyLeadsViewModel), kind, propertyId);

    public async Task<bool> OpenDealEditorAsync(Guid? presetClientId = null, DealDto? edit = null)
    {
        // Both optional arguments go into DealEditorContext unchanged, and either may be null.
        var context = new DealEditorContext(edit, presetClientId);
        var dialog = (AddEditDealViewModel)(object)ApplicationServiceProvider.CreateInstance(typeof(AddEditDealViewModel), context);

        return await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditDealViewModel>(dialog) is not null;
    }
}
