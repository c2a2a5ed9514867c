/*
 * Opens the detail view for entity references of type "supplier". It loads the supplier by id and
 * maps it to the Supplier domain type. It then builds the overview view model through the
 * application service provider and shows it in a sliding panel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modularity;
using CytaVex.Suppliers;
using MapsterMapper;

namespace CytaVex.Apps.Module.Suppliers;

public class SupplierUiProvider : IEntityUiProvider
{
    public const string Supplier = "supplier";

    public IReadOnlyCollection<string> EntityTypes { get; } = new[] { Supplier };

    private readonly ISupplierAppService _supplierAppService;
    private readonly IMapper _mapper;

    public SupplierUiProvider(ISupplierAppService supplierAppService, IMapper mapper)
    {
        _supplierAppService = supplierAppService;
        _mapper = mapper;
    }

    /// <summary>
    /// Returns the text "Supplier" for any entityType, because nameof yields the constant's name,
    /// not its value "supplier".
    /// </summary>
    public string? JournalEntityNameOf(string entityType) => nameof(Supplier);

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var supplier = await _supplierAppService.GetSupplierByIdAsync(entity.Id);
        // When no supplier matches the id, nothing is opened and the caller receives null.
        if (supplier is null) return null;
        // The service result is mapped to CytaVex.Suppliers.Supplier before the view model is
        // created.
        var viewModel = (SupplierOverviewViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(SupplierOverviewViewModel), _mapper.Map<CytaVex.Suppliers.Supplier>(supplier));
        // The caller receives whatever the sliding content service returns for this view model.
        return await SlidingContentService.Instance.OpenSlidingContentAsync<SupplierOverviewViewModel>(viewModel, false, true, true, true);
    }
}
