/*
 * Opens an employee's record for the employee entity type. It creates the detail view model with a
 * context carrying the entity id, shows it in the sliding panel and returns whatever the panel
 * yields. The journal entity name is the same for any type passed.
 */
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modularity;
using CytaVex.Modules.Hr.ViewModels;

namespace CytaVex.Modules.Hr;

/// <summary>Fiche d'un salarié (type d'entité <c>employee</c>), ouverte depuis la liste, un justificatif ou la recherche.</summary>
public class EmployeeUiProvider : IEntityUiProvider
{
    public const string Employee = "employee";

    public IReadOnlyCollection<string> EntityTypes { get; } = [Employee];

    public string JournalEntityNameOf(string entityType) => "Employee";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var viewModel = (EmployeeDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(EmployeeDetailViewModel), new EmployeeDetailContext(entity.Id))!;
        return await SlidingContentService.Instance.OpenSlidingContentAsync<EmployeeDetailViewModel>(viewModel, false, false, true, true);
    }
}
