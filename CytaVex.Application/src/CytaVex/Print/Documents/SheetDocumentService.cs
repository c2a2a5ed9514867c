/*
 * Turns entity DTOs into printable sheets and a project attestation, then hands each result to the
 * output service. Each public method fills one view model from its DTO and renders it through the
 * injected renderer. The render call gets a template key, French as the language, and a file name
 * made of a fixed prefix plus the entity's name. Only after rendering has finished is the result
 * opened. Static helpers supply today's date, money text from the current currency format, and
 * localization keys for statuses; the unit status key is delegated to
 * ApartmentFicheDocumentService.
 */
using CytaVex.Apartments;
using CytaVex.Clients.Dtos;
using CytaVex.Company;
using CytaVex.Formatting;
using CytaVex.Repositories.Projects.Dto;
using CytaVex.Suppliers.SupplierProjects.Dtos;
using CytaVex.Enums;
using CytaVex.Projects;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises.Dtos;

namespace CytaVex.Print.Documents;

/// <summary>
/// Point d'entrée des documents à deux modèles du collecteur : fiches et
/// attestations. Chacun résout les textes, qui changent avec la langue, avant de
/// rendre ; la sortie reste celle du poste.
/// </summary>
public class SheetDocumentService : ISheetDocumentService
{
    /// <summary>
    /// Every method uses this renderer; premises and parkings share the "unit-sheet" template and
    /// differ only by KindKey.
    /// </summary>
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public SheetDocumentService(IDocumentRenderer renderer, IDocumentOutput output)
    {
        _renderer = renderer;
        _output = output;
    }

    public async Task OpenPremiseAsync(GetPremiseDto premise)
    {
        // Size is set only when positive, and N0 rounds away decimals, so 85.6 prints as "86 m²".
        // TotalPrice treats a missing price as zero. Paid and Remaining stay null when there is no
        // client, so an unsold unit shows no payment lines rather than zeros.
        var result = await _renderer.RenderAsync("unit-sheet", new UnitSheet
        {
            KindKey = "unit_premise_kind",
            Name = premise.Name,
            ProjectName = premise.ProjectName,
            Size = premise.Size > 0 ? premise.Size.ToString("N0", FrenchTypography.French) + " m²" : null,
            StatusKey = StatusKey(premise.Status),
            TotalPrice = Money(premise.TotalPrice ?? 0),
            BuyerName = BuyerName(premise.Client),
            Paid = premise.Client == null ? null : Money(premise.TotalPaymentAmount ?? 0),
            Remaining = premise.Client == null ? null : Money(premise.RestOfPayment ?? 0),
            IssuedOn = Today,
        }, Language.French, "fiche-local-" + premise.Name);

        // Runs only after RenderAsync completes; the rendered result is passed on unchanged.
        await _output.OpenAsync(result);
    }

    public async Task OpenParkingAsync(GetParkingDto parking)
    {
        // Same mapping as for a premise, without a Size line.
        var result = await _renderer.RenderAsync("unit-sheet", new UnitSheet
        {
            KindKey = "unit_parking_kind",
            Name = parking.Name,
            ProjectName = parking.ProjectName,
            StatusKey = StatusKey(parking.Status),
            TotalPrice = Money(parking.TotalPrice ?? 0),
            BuyerName = BuyerName(parking.Client),
            Paid = parking.Client == null ? null : Money(parking.TotalPaymentAmount ?? 0),
            Remaining = parking.Client == null ? null : Money(parking.RestOfPayment ?? 0),
            IssuedOn = Today,
        }, Language.French, "fiche-parking-" + parking.Name);

        await _output.OpenAsync(result);
    }

    public async Task OpenClientAsync(GetClientDto client)
    {
        // A DateOnly birth date is turned into a DateTime at midnight for ShortDate; with no birth
        // date the field stays null.
        var result = await _renderer.RenderAsync("client-sheet", new ClientSheet
        {
            FullName = client.FullName,
            Address = client.Address,
            City = client.City,
            Phone = client.Phone,
            Email = client.Email,
            Nif = client.Nif,
            Rc = client.RegistreCommerce,
            BirthDate = client.BirthDate is { } date
                ? FrenchTypography.ShortDate(date.ToDateTime(TimeOnly.MinValue))
                : null,
            BirthPlace = client.BirthPlace,
            IssuedOn = Today,
        }, Language.French, "fiche-client-" + client.FullName);

        await _output.OpenAsync(result);
    }

    public async Task OpenSupplierProjectAsync(GetSupplierProjectDto supplierProject)
    {
        // Supplier and Project may be null, and each field then becomes null; concatenating a null
        // company name adds nothing, so the file name is just the prefix.
        var result = await _renderer.RenderAsync("supplier-sheet", new SupplierSheet
        {
            CompanyName = supplierProject.Supplier?.CompanyName,
            Address = supplierProject.Supplier?.CompanyAddress,
            City = supplierProject.Supplier?.CompanyCity,
            Phone = supplierProject.Supplier?.Phone,
            Email = supplierProject.Supplier?.Email,
            Tva = supplierProject.Supplier?.Tva,
            ProjectName = supplierProject.Project?.Name,
            ProjectAddress = supplierProject.Project?.Address,
            IssuedOn = Today,
        }, Language.French, "fiche-fournisseur-" + supplierProject.Supplier?.CompanyName);

        await _output.OpenAsync(result);
    }

    public async Task OpenProjectAttestationAsync(GetAllProjectsDto project)
    {
        // ProjectStatusKey maps any status other than Completed, Retarded or Archived to the
        // in-progress key.
        var result = await _renderer.RenderAsync("decision-attestation", new DecisionAttestation
        {
            ProjectName = project.Name,
            Address = project.Address,
            StartedOn = FrenchTypography.LongDate(project.ProjectDate),
            StatusKey = ProjectStatusKey(project.CurrentProjectStatus),
            IssuedOn = FrenchTypography.LongDate(DateTime.Today),
        }, Language.French, "attestation-" + project.Name);

        await _output.OpenAsync(result);
    }

    /// <summary>Clé de localisation du statut d'un local ou d'un parking — un type d'objets.</summary>
    public static string StatusKey(Status status) => ApartmentFicheDocumentService.StatusKey(status);

    /// <summary>Clé de localisation du statut d'un projet.</summary>
    public static string ProjectStatusKey(ProjectStatus status) => status switch
    {
        ProjectStatus.Completed => "project_completed",
        ProjectStatus.Retarded => "project_retarded",
        ProjectStatus.Archived => "project_archived",
        _ => "project_in_progress",
    };

    /// <summary>
    /// A property, not a field, so it reads the date again on each use and matches the day of the
    /// call.
    /// </summary>
    private static string Today => FrenchTypography.LongDate(DateTime.Today);

    /// <summary>
    /// Null client gives a null buyer name, which the unit sheets leave empty.
    /// </summary>
    private static string? BuyerName(GetClientDto? client) => client?.FullName;

    /// <summary>Montant — suffixe dérivé du symbole.</summary>
    private static string Money(decimal value) => CurrencyFormat.Current.Write(value, FrenchTypography.French);
}
