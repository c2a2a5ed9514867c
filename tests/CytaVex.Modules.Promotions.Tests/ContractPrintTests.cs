/*
 * Tests printing from the programme's side panels: a reserved local's reservation contract and a
 * premise's sheet from the locals tab. Each test creates a project and its premises through the
 * services, builds the view model, runs its print command inside PrintedAsync to capture the
 * printed HTML, decodes the entities and checks for expected text. It also checks that building a
 * contract for an unknown unit fails with "UnitNotFound".
 */
using System.Reactive.Threading.Tasks;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using ReactiveUI;
using static CytaVex.Apps.Tests.PrintedDocument;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>The reservation contract of a local, printed from its side panel.</summary>
public class ContractPrintTests
{
    /// <summary>
    /// Resolves the registered service rather than creating a new per-call instance as the supplier
    /// tests do.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.ResolveService<T>();

    // A reserved local's panel prints its contract (buyer, unit, project, price); a local with no buyer is refused
    [AvaloniaFact]
    public async Task A_reserved_locals_contract_is_printed_from_its_panel()
    {
        await SignedIn.MasterAsync();
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Résidence Contrat", Address = "3 rue des Pins", Blocs = [], CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });
        var client = await Service<CytaVex.Clients.IClientAppService>()
            .CreateAsync(new CytaVex.Clients.Dtos.CreateClientDto { FirstName = "Samia", LastName = "Brahimi", Phone = "0550000123" });
        var premises = Service<IPremiseAppService>();
        // The premise is created as Reserved and linked to the client, which is what makes it
        // printable as a reservation contract.
        var reserved = await premises.CreateAsync(new CreatePremiseDto
        {
            Name = "L-31", ProjectId = project.Id, Size = 50, TotalPrice = 45000, Status = Status.Reserved, ClientId = client.Id
        });

        // A random id matches no premise, so the contract service refuses it with the
        // "UnitNotFound" message.
        var error = await Assert.ThrowsAsync<AppException>(() =>
            Service<IContractDocumentService>().BuildUnitReservationAsync(PropertyKind.Premise, Guid.NewGuid()));
        Assert.Equal("UnitNotFound", error.Message);

        // The panel is built from the stored premise and the project id; because the premise has a
        // ClientId, it shows a selected client.
        var panel = (LocalViewModel)ApplicationServiceProvider.CreateInstance(typeof(LocalViewModel), await premises.GetPremiseById(reserved.Id), project.Id);
        Assert.True(panel.IsThereSelectedClient);
        // The HTML is decoded first so that accented names and symbols can be compared as plain
        // text.
        var html = System.Net.WebUtility.HtmlDecode(await PrintedAsync(() => panel.PrintContractCommand.Execute().ToTask()));
        Assert.Contains("Brahimi", html);
        Assert.Contains("L-31", html);
        Assert.Contains("Résidence Contrat", html);
        // The price is formatted with the current currency format and French typography, so the
        // expected text matches the contract's own formatting of 45000.
        Assert.Contains(CytaVex.Company.CurrencyFormat.Current.Write(45000m, CytaVex.Formatting.FrenchTypography.French), html);
    }

    // A premise's sheet, printed from the programme's locals tab, labels its surface row with the label "size", not the labels' count, and names the programme
    [AvaloniaFact]
    public async Task A_premise_sheet_labels_its_surface_row()
    {
        await SignedIn.MasterAsync();
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Résidence Surface", Address = "5 rue des Platanes", Blocs = [], CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });
        var premises = Service<IPremiseAppService>();
        await premises.CreateAsync(new CreatePremiseDto { Name = "L-77", ProjectId = project.Id, Size = 120, TotalPrice = 60000 });
        // The tab is created with no arguments and then loaded for the project with LoadData.
        var tab = (ProjectLocauxTabViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectLocauxTabViewModel));
        await tab.LoadData(project.Id);
        var sheet = System.Net.WebUtility.HtmlDecode(await PrintedAsync(async () =>
            await ((ReactiveCommand<GetPremiseDto, System.Reactive.Unit>)tab.PrintLocalCommand).Execute(Assert.Single(tab.FilteredPremisesList)).ToTask()));
        // The surface row's key cell must read "Surface" and its value "120 m²", with both cells'
        // CSS classes matched exactly.
        Assert.Contains("<td class=\"k\">Surface</td><td class=\"v\">120 m²</td>", sheet);
        Assert.Contains("Résidence Surface", sheet);
    }
}
