using System;
using System.Collections.Generic;
using ReactiveUI;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Clients.Dtos;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>The editor's construction and its save gate: a contact and a date are needed.</summary>
public partial class LogListingVisitViewModel
{
    public LogListingVisitViewModel(CytaVex.Crm.IPartyInteractionAppService interactions,
        CytaVex.Clients.IClientAppService clients, ListingLogContext context)
    {
        _interactions = interactions;
        _clients = clients;
        _context = context;
        Contacts = new List<GetClientDto>();
        OccurredAt = DateTime.Now;
        Notes = string.Empty;
        Error = string.Empty;
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        // Closing without a view model hands back no result: nothing was saved.
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<LogListingVisitViewModel>());
        this.WhenAnyValue(x => x.SelectedContact, x => x.OccurredAt).Subscribe(OnSaveInputsChanged);
        BeginLoading();
    }

    public bool CanSave => SelectedContact is not null && OccurredAt is not null;
}
