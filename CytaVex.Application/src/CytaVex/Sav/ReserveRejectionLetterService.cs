/*
 * Produces a French rejection letter for a single rejected reserve and can archive and open it.
 * BuildAsync loads the reserve and its optional client, checks the status and renders the letter.
 * OpenAsync calls BuildAsync first, so those checks run before anything is archived. It then
 * stores the HTML under FileKeyFor's key and opens the document.
 */
using CytaVex.Enums;
using System.Linq.Expressions;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Sav;

public class ReserveRejectionLetterService(
    IRepository<Reserve, Guid> reserves,
    IRepository<Client, Guid> clients,
    IDocumentRenderer renderer,
    IDocumentOutput output,
    IFilesService files,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), IReserveRejectionLetterService
{
    private readonly IFilesService _files = files;

    private readonly IRepository<Reserve, Guid> _reserves = reserves;

    private readonly IRepository<Client, Guid> _clients = clients;

    private readonly IDocumentRenderer _renderer = renderer;

    private readonly IDocumentOutput _output = output;

    public static string FileKeyFor(Guid reserveId)
    {
        return $"courrier-rejet-{reserveId:N}";
    }

    public async Task OpenAsync(Guid reserveId)
    {
        var letter = await BuildAsync(reserveId);
        // The reserve is read again only for its number in the archive title. BuildAsync has
        // already thrown if the reserve was missing.
        var reserve = await _reserves.GetAll().AsNoTracking().FirstAsync(r => r.Id == reserveId);

        await _files.ArchiveGeneratedAsync(
            FileKeyFor(reserveId),
            Module.Reserve,
            reserveId,
            "RejectionLetter",
            "Courrier de rejet " + reserve.Number,
            content: System.Text.Encoding.UTF8.GetBytes(letter.Html),
            contentType: ".html");

        await _output.OpenAsync(letter);
    }

    public async Task<DocumentResult> BuildAsync(Guid reserveId)
    {
        // A missing reserve raises ReserveNotFound, and any status other than Rejected raises
        // ReserveLetterNeedsRejection, both before any client lookup.
        var reserve = await _reserves.GetAll().AsNoTracking().FirstOrDefaultAsync(r => r.Id == reserveId)
                      ?? throw new AppException("ReserveNotFound");

        if (reserve.Status != ReserveStatus.Rejected)
        {
            throw new AppException("ReserveLetterNeedsRejection");
        }

        // The client is queried only when the reserve has a ClientId; an id with no matching
        // client also leaves it null.
        var client = reserve.ClientId is { } clientId
            ? await _clients.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == clientId)
            : null;

        // The name stored on the reserve wins. Otherwise the client's first and last names are
        // joined, and with no client the trim leaves an empty recipient.
        var recipient = !string.IsNullOrWhiteSpace(reserve.ClientName)
            ? reserve.ClientName
            : $"{client?.FirstName} {client?.LastName}".Trim();

        // The letter date falls back to today when the reserve has no RejectedAt.
        var model = new ReserveRejectionLetter
        {
            Number = reserve.Number,
            PropertyLabel = reserve.PropertyLabel,
            Recipient = recipient,
            RecipientAddress = client?.Address,
            Date = FrenchTypography.LongDate(reserve.RejectedAt ?? DateTime.Today),
            Description = reserve.Description,
            Location = reserve.Location,
            ReportedOn = FrenchTypography.LongDate(reserve.CreationTime),
            Reason = reserve.RejectionReason
        };

        return await _renderer.RenderAsync("reserve-rejection", model, Language.Fr, "courrier-rejet-" + reserve.Number);
    }
}
