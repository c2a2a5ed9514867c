/*
 * Loads one site meeting report by id with its points, turns it into the print model and renders
 * it through the "site-pv" template in French. The date is written out in long French form, and
 * the points keep the order they were entered in. OpenAsync builds the document and hands it to
 * the document output. BuildAsync can also be called on its own to get the rendered result without
 * opening it.
 */
using global::CytaVex.Domain;
using global::CytaVex.Enums;
using global::CytaVex.Formatting;
using global::CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;
using MeetingPoint = CytaVex.Print.Documents.MeetingPoint;
using SitePvModel = CytaVex.Print.Documents.SitePv;

namespace CytaVex.Chantier;

/// <summary>Le PV de chantier en document imprimé.</summary>
public class SitePvDocumentService : AppServiceBase, ISitePvDocumentService
{
    private readonly IRepository<SitePv, Guid> _pvs;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public SitePvDocumentService(
        IRepository<SitePv, Guid> pvs,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _pvs = pvs;
        _renderer = renderer;
        _output = output;
    }

    public async Task OpenAsync(Guid pvId)
    {
        await _output.OpenAsync(await BuildAsync(pvId));
    }

    public async Task<DocumentResult> BuildAsync(Guid pvId)
    {
        // The points must be included because the model reads them below. An unknown id throws
        // "PvNotFound" instead of yielding null.
        var pv = await _pvs.GetAll()
                     .AsNoTracking()
                     .Include(candidate => candidate.Points)
                     .FirstOrDefaultAsync(candidate => candidate.Id == pvId)
                 ?? throw new AppException("PvNotFound");

        var model = new SitePvModel
        {
            Number = pv.Number,
            Date = FrenchTypography.LongDate(pv.Date),
            Subject = pv.Subject,
            Attendees = pv.Attendees,
            Points = pv.Points.OrderBy(point => point.Rank)
                .Select(point => new MeetingPoint(point.Text, point.IsDecision))
                .ToList(),
        };

        // The output name carries the report number, so number 12 gives "pv-chantier-12".
        return await _renderer.RenderAsync("site-pv", model, Language.Fr, $"pv-chantier-{pv.Number}");
    }
}
