/*
 * Each OpenFor method turns one subject into its letter model and passes it to the company
 * document service. It sends the document key, French as the language, and a file name made of the
 * key, a dash and the subject's name or lease number. The methods return the service's task
 * directly, so any failure surfaces to the caller when the task is awaited.
 */
using CytaVex.Clients.Dtos;
using CytaVex.Company;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Rentals;
using CytaVex.Repositories.Projects.Dto;

namespace CytaVex.Print.Documents;

/// <summary>
/// Ouvre un courrier de la société pour un sujet : le sujet est mis en forme dans son modèle de
/// lettre (<see cref="ClientLetter"/>, <see cref="LeaseLetter"/>, <see cref="UnitLetter"/>,
/// <see cref="ProjectLetter"/>), puis le document de la société est rendu et ouvert.
/// </summary>
public class CompanyLetterService : ICompanyLetterService
{
    private readonly ICompanyDocumentService _documents;

    public CompanyLetterService(ICompanyDocumentService documents)
    {
        _documents = documents;
    }

    /// <summary>
    /// A null full name becomes empty in the letter, and the file name then ends with the dash. Rc
    /// comes from RegistreCommerce.
    /// </summary>
    public Task OpenForClientAsync(string documentKey, GetClientDto client) =>
        _documents.OpenAsync(documentKey, new ClientLetter
        {
            FullName = client.FullName ?? string.Empty,
            IssuedOn = Today,
            Address = client.Address,
            Phone = client.Phone,
            Email = client.Email,
            Nif = client.Nif,
            Nis = client.Nis,
            Rc = client.RegistreCommerce,
        }, Language.French, $"{documentKey}-{client.FullName}");

    /// <summary>
    /// A blank property label is sent as null. The rent is always formatted, while charges are left
    /// out when zero or less.
    /// </summary>
    public Task OpenForLeaseAsync(string documentKey, LeaseDto lease) =>
        _documents.OpenAsync(documentKey, new LeaseLetter
        {
            Reference = lease.Number,
            IssuedOn = Today,
            TenantName = lease.TenantName,
            PropertyLabel = string.IsNullOrWhiteSpace(lease.PropertyLabel) ? null : lease.PropertyLabel,
            StartDate = FrenchTypography.LongDate(lease.StartDate),
            EndDate = FrenchTypography.LongDate(lease.EndDate),
            Rent = Money(lease.MonthlyRent),
            Charges = lease.MonthlyCharges > 0 ? Money(lease.MonthlyCharges) : null,
        }, Language.French, $"{documentKey}-{lease.Number}");

    /// <summary>
    /// Size appears only when positive, rounded to whole numbers with French digit grouping, so
    /// 85.4 becomes "85 m²". BuyerName is null when the premise has no client.
    /// </summary>
    public Task OpenForPremiseAsync(string documentKey, GetPremiseDto premise) =>
        _documents.OpenAsync(documentKey, new UnitLetter
        {
            Name = premise.Name ?? string.Empty,
            KindKey = "unit_premise_kind",
            IssuedOn = Today,
            ProjectName = premise.ProjectName,
            Size = premise.Size > 0 ? premise.Size.ToString("N0", FrenchTypography.French) + " m²" : null,
            StatusKey = SheetDocumentService.StatusKey(premise.Status),
            BuyerName = premise.Client?.FullName,
        }, Language.French, $"{documentKey}-{premise.Name}");

    /// <summary>
    /// Parkings carry no size, and their name is passed as is, with no null fallback.
    /// </summary>
    public Task OpenForParkingAsync(string documentKey, GetParkingDto parking) =>
        _documents.OpenAsync(documentKey, new UnitLetter
        {
            Name = parking.Name,
            KindKey = "unit_parking_kind",
            IssuedOn = Today,
            ProjectName = parking.ProjectName,
            StatusKey = SheetDocumentService.StatusKey(parking.Status),
            BuyerName = parking.Client?.FullName,
        }, Language.French, $"{documentKey}-{parking.Name}");

    /// <summary>
    /// The start date comes from ProjectDate, and the status goes through the project status key
    /// rather than the unit one.
    /// </summary>
    public Task OpenForProjectAsync(string documentKey, GetAllProjectsDto project) =>
        _documents.OpenAsync(documentKey, new ProjectLetter
        {
            Name = project.Name ?? string.Empty,
            IssuedOn = Today,
            Address = project.Address,
            Description = project.Description,
            StartedOn = FrenchTypography.LongDate(project.ProjectDate),
            StatusKey = SheetDocumentService.ProjectStatusKey(project.CurrentProjectStatus),
        }, Language.French, $"{documentKey}-{project.Name}");

    /// <summary>
    /// Evaluated on every call, so each letter shows the day it is opened.
    /// </summary>
    private static string Today => FrenchTypography.LongDate(DateTime.Today);

    /// <summary>
    /// Uses the current currency format with French number rules.
    /// </summary>
    private static string Money(decimal value) => CurrencyFormat.Current.Write(value, FrenchTypography.French);
}
