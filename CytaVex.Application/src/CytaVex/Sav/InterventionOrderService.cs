using System.Linq.Expressions;
using System.Text;
using Microsoft.EntityFrameworkCore;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using CytaVex.Suppliers;

namespace CytaVex.Sav;

/// <summary>
/// L'ordre d'intervention : document que l'entreprise remet au fournisseur PRENEUR d'un réserve
/// — UNE fiche par réserve, reprenant tout le dossier (logement, client, problème,
/// localisation, urgence, intervenant, date prévue), à renseigner par les deux parties.
/// Archivée sur le chantier au même instant, dans le même geste que l'impression.
/// </summary>
public class InterventionOrderService : AppServiceBase, IInterventionOrderService
{
    /// <summary>
    /// Every dependency is injected and held read-only for the life of the service.
    /// </summary>
    private readonly IRepository<Reserve, Guid> _reserves;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<Supplier, Guid> _suppliers;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;
    private readonly IFilesService _files;

    public InterventionOrderService(
        IRepository<Reserve, Guid> reserves, IRepository<Client, Guid> clients,
        IRepository<Supplier, Guid> suppliers,
        IDocumentRenderer renderer, IDocumentOutput output, IFilesService files,
        ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _files = files;
        _reserves = reserves;
        _clients = clients;
        _suppliers = suppliers;
        _renderer = renderer;
        _output = output;
    }

    /// <summary>
    /// L'ordre d'un réserve — le même nom de fichier à chaque génération.
    /// </summary>
    public static string FileKeyFor(Guid reserveId) => $"ordre-intervention-{reserveId:N}";

    /// <summary>Imprime — rendu, archivage sur le chantier, ouverture.</summary>
    public async Task OpenAsync(Guid reserveId)
    {
        // BuildAsync runs first so a missing or unassigned reserve throws before anything is
        // archived or opened.
        var order = await BuildAsync(reserveId);
        // FirstAsync throws if the reserve is gone, but BuildAsync has just found it, so this
        // reads the same row again for its number.
        var reserve = await _reserves.GetAll().AsNoTracking().FirstAsync(r => r.Id == reserveId);

        // Le document est de toute façon archivé sur le chantier : ce sont ses octets — ceux que
        // l'utilisateur vient de voir — qui y vont. Enregistrés tels quels, pas recalculés.
        await _files.ArchiveGeneratedAsync(
            FileKeyFor(reserveId), Module.Chantier, reserveId,
            documentType: "InterventionOrder",
            name: $"Ordre d'intervention {reserve.Number}",
            content: Encoding.UTF8.GetBytes(order.Html),
            contentType: ".html");

        // Opening comes after archiving, so a failed archive means the user never sees an order
        // that was not filed.
        await _output.OpenAsync(order);
    }

    public async Task<DocumentResult> BuildAsync(Guid reserveId)
    {
        // A missing reserve becomes AppException "ReserveNotFound" instead of a null further down.
        var reserve = await _reserves.GetAll().AsNoTracking().FirstOrDefaultAsync(r => r.Id == reserveId)
            ?? throw new AppException("ReserveNotFound");

        // An order is only printed for a reserve in the Assigned status that also has an assignee;
        // either condition failing throws "ReserveOrderNeedsAssignment".
        if (reserve.Status != ReserveStatus.Assigned || !reserve.HasAssignee)
            throw new AppException("ReserveOrderNeedsAssignment");

        // No client id means no client lookup; the phone fields then stay null.
        var client = reserve.ClientId is { } clientId
            ? await _clients.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == clientId)
            : null;

        // A free-text team has no supplier id, so supplier stays null and the assignee phone is
        // empty.
        var supplier = reserve.AssignedSupplierId is { } supplierId
            ? await _suppliers.GetAll().AsNoTracking().FirstOrDefaultAsync(s => s.Id == supplierId)
            : null;

        // Each field falls back: with no planned date the order shows today; the assignee is the
        // supplier's company name, else the stored supplier name, else the team; the on-site
        // contact is the reserve's client name, else the client's first and last name trimmed,
        // which is empty when there is no client.
        var order = new InterventionOrder
        {
            Number = reserve.Number,
            PlannedDate = FrenchTypography.LongDate(reserve.PlannedDate ?? DateTime.Today),
            Assignee = supplier?.CompanyName ?? reserve.AssignedSupplierName ?? reserve.AssignedTeam,
            AssigneePhone = supplier?.Phone,
            OnSiteContact = string.IsNullOrWhiteSpace(reserve.ClientName) ? $"{client?.FirstName} {client?.LastName}".Trim() : reserve.ClientName,
            OnSitePhone = client?.Phone,
            OnSiteOtherPhone = client?.SecondPhone,
            PropertyLabel = reserve.PropertyLabel,
            Location = reserve.Location,
            Description = reserve.Description,
            ReportedOn = FrenchTypography.LongDate(reserve.CreationTime),
            SeverityKey = SeverityKey(reserve.Severity),
            IsOutOfWarranty = reserve.IsOutOfWarranty,
            PlanHistory = reserve.PlanHistory
        };

        // Always rendered in French; the output name uses the reserve number while the archive key
        // uses the id.
        return await _renderer.RenderAsync("intervention-order", order, Language.French, $"ordre-intervention-{reserve.Number}");
    }

    /// <summary>
    /// Any severity other than Urgent or Major, including values added later, maps to
    /// "severity_minor".
    /// </summary>
    public static string SeverityKey(ReserveSeverity severity) => severity switch
    {
        ReserveSeverity.Urgent => "severity_urgent",
        ReserveSeverity.Major => "severity_major",
        _ => "severity_minor"
    };
}
