/*
 * Lets the host open the detail of a SAV reserve. It declares "reserve" as its only entity type
 * and answers "Reserve" as the journal name for any type asked. On open, it builds a
 * ReserveDetailViewModel from the entity id and shows it as sliding content.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modularity;
using CytaVex.Modules.Sav.ViewModels;
using CytaVex.Sav;

namespace CytaVex.Modules.Sav;

/// <summary>Fiche d'une réserve SAV.</summary>
public class ReserveUiProvider : IEntityUiProvider
{
    public const string Reserve = "reserve";

    /// <inheritdoc />
    public IReadOnlyCollection<string> EntityTypes { get; } = new[] { Reserve };

    /// <inheritdoc />
    public string? JournalEntityNameOf(string entityType) => "Reserve";

    /// <inheritdoc />
    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        // The view model gets only the id, wrapped in a ReserveDetailContext, and the optional
        // context argument is ignored.
        var viewModel = (ReserveDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(ReserveDetailViewModel),
            new ReserveDetailContext(entity.Id));

        // The awaited result of the sliding content is handed back as the result of the open.
        return await SlidingContentService.Instance.OpenSlidingContentAsync<ReserveDetailViewModel>(viewModel, false, false, true, true);
    }
}
