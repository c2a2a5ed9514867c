/*
 * Builds the fund-call document for one contract instalment once its construction milestone is
 * reached, then renders it with the French "fund-call" template. BuildAsync reads the instalment
 * with its apartment and client, then its milestone and that milestone's phase. It throws
 * AppException with a French message when the instalment is missing, has no milestone, points to a
 * missing milestone, or the milestone has no reached date. The reached date anchors both photo
 * selection and the fallback due date. OpenAsync builds the document and passes it to the output.
 */
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using CytaVex.Projects;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace CytaVex.Chantier;

/// <summary>
/// Écrit l'appel de fonds à partir d'une échéance de contrat dont le jalon de
/// chantier est atteint.
/// </summary>
public class FundCallDocumentService : AppServiceBase, IFundCallDocumentService
{
    /// <summary>
    /// French culture used for the percentage share and the money amounts.
    /// </summary>
    private static readonly CultureInfo Fr = FrenchTypography.French;
    private readonly IRepository<ScheduleApartment, Guid> _instalments;
    private readonly IRepository<ConstructionMilestone, Guid> _milestones;
    private readonly IRepository<ConstructionPhase, Guid> _phases;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;
    private readonly IPhasePhotoService _photos;

    public FundCallDocumentService(
        IRepository<ScheduleApartment, Guid> instalments,
        IRepository<ConstructionMilestone, Guid> milestones,
        IRepository<ConstructionPhase, Guid> phases,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        IPhasePhotoService photos,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _instalments = instalments;
        _milestones = milestones;
        _phases = phases;
        _renderer = renderer;
        _output = output;
        _photos = photos;
    }

    /// <summary>
    /// Any AppException from BuildAsync propagates, so nothing is handed to the output unless the
    /// document was built.
    /// </summary>
    public async Task OpenAsync(Guid scheduleId)
    {
        var doc = await BuildAsync(scheduleId);
        await _output.OpenAsync(doc);
    }

    public async Task<DocumentResult> BuildAsync(Guid scheduleId)
    {
        // No entity is changed here, so change tracking is turned off for this read and the ones
        // below.
        var instalment = (await _instalments.GetAll()
            .AsNoTracking()
            .Include(i => i.Apartment)
            .Include(i => i.Client)
            .FirstOrDefaultAsync(i => i.Id == scheduleId))
            ?? throw new AppException("Échéance introuvable.");

        var milestoneId = instalment.MilestoneId
            ?? throw new AppException("Cette échéance n'est pas appelée par un jalon : il n'y a pas d'appel de fonds à écrire.");
        var milestone = await _milestones.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(m => m.Id == milestoneId)
            ?? throw new AppException("Jalon introuvable.");
        // A milestone without a reached date means the instalment is not yet due, so no document
        // may be produced.
        var reached = milestone.ReachedDate
            ?? throw new AppException("Le jalon n'est pas atteint : cette échéance n'est pas encore exigible.");

        // A missing phase does not stop the document: it then carries no photos and no phase name.
        var phase = await _phases.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == milestone.PhaseId);

        // Les photos sont le *constat* porté par le document : les trois plus
        // proches de l'atteinte du jalon, remises dans l'ordre chronologique.
        var photos = phase is null
            ? new List<PhasePhotoDto>()
            : (await _photos.GetForPhaseAsync(phase.Id, true))
                .Where(photo => photo.Content is { Length: > 0 })
                .OrderBy(photo => Math.Abs((photo.TakenOn - reached).TotalDays))
                .Take(3)
                .OrderBy(photo => photo.TakenOn)
                .ToList();

        var client = instalment.Client;
        var villa = instalment.Apartment;

        // Amount falls back to zero when PendingAmount is null. DueOn prefers PendingPaymentDate,
        // else reached plus the payment term: reached 10 March with 30 days gives 9 April. Trim
        // keeps a missing first or last name from leaving a stray space. Each photo caption is
        // "caption — date", or just the date when the caption is blank.
        var due = new FundCall
        {
            ClientName = client is null ? null : $"{client.FirstName} {client.LastName}".Trim(),
            UnitName = villa?.Name,
            MilestoneName = milestone.Name,
            PhaseName = phase?.Name,
            ReachedOn = FrenchTypography.LongDate(reached),
            Share = FrenchTypography.PercentCompact((decimal)instalment.Percentage, Fr),
            Amount = Money(instalment.PendingAmount ?? 0m),
            PaymentTermDays = instalment.PaymentTermDays,
            DueOn = FrenchTypography.LongDate(instalment.PendingPaymentDate
                ?? reached.AddDays(instalment.PaymentTermDays)),
            Photos = photos.Select(photo => new ProgressPhoto(
                $"data:image/{ImageFormat(photo.ContentType)};base64,{Convert.ToBase64String(photo.Content!)}",
                string.IsNullOrWhiteSpace(photo.Caption)
                    ? FrenchTypography.LongDate(photo.TakenOn)
                    : $"{photo.Caption} — {FrenchTypography.LongDate(photo.TakenOn)}")).ToList(),
            IssuedOn = FrenchTypography.LongDate(DateTime.Today)
        };

        // The output file name is built from the apartment name.
        return await _renderer.RenderAsync("fund-call", due, Language.French,
            $"appel-de-fonds-{villa?.Name}");
    }

    private static string Money(decimal value) => CurrencyFormat.Current.Write(value, Fr);

    /// <summary>
    /// Leading dots are stripped and the value lowercased, so ".PNG" becomes "png". Only png and
    /// gif pass through; anything else, null included, is labelled jpeg.
    /// </summary>
    private static string ImageFormat(string contentType) => (contentType ?? string.Empty).TrimStart('.').ToLowerInvariant() switch
    {
        "png" => "png",
        "gif" => "gif",
        _ => "jpeg"
    };
}
