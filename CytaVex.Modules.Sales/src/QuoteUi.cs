using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Crm;
using CytaVex.Modularity;
using CytaVex.Modules.Sales.ViewModels;
using CytaVex.Sales;

namespace CytaVex.Modules.Sales;

/// <summary>
/// Sales' UI entry points for other modules: the "+ new quote" editor on a property
/// (<see cref="IQuoteUi"/>), and the quote overview (entity type <c>quote</c>).
/// </summary>
public class QuoteUi : IQuoteUi, IEntityUiProvider
{
    public const string Quote = "quote";

    public IReadOnlyCollection<string> EntityTypes { get; } = [Quote];

    public string JournalEntityNameOf(string entityType) => "Quote";

    public async Task<bool> OpenNewQuoteAsync(PropertyKind kind, Guid propertyId)
    {
        var viewModel = (AddEditQuoteViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditQuoteViewModel), new QuoteEditorContext(kind, propertyId))!;
        // The editor closes with itself after a save and with null when cancelled.
        return await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditQuoteViewModel>(viewModel, false, false, true) is not null;
    }

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var viewModel = (QuoteOverviewViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(QuoteOverviewViewModel), new QuoteOverviewContext(entity.Id))!;
        return await SlidingContentService.Instance.OpenSlidingContentAsync<QuoteOverviewViewModel>(viewModel, false, false, true, true);
    }
}
