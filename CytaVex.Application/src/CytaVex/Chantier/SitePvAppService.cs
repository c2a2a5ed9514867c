using global::CytaVex.Carriers;
using global::CytaVex.Domain;
using global::CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>
/// Le PV de chantier — le compte rendu de réunion de chantier, daté et
/// numéroté dans la suite « PV ».
///
/// Le numéro est attribué au premier enregistrement et ne change plus ensuite.
///
/// Le PV s'enregistre avec ses points (l'ordre du jour et les décisions de la
/// réunion) : l'enregistrement remplace l'intégralité des points.
/// </summary>
public class SitePvAppService : AppServiceBase, ISitePvAppService
{
    private readonly IRepository<SitePv, Guid> _pvs;
    private readonly IRepository<SitePvPoint, Guid> _points;
    private readonly INumberSequenceService _numbers;
    private readonly IUnitOfWork _unitOfWork;

    public SitePvAppService(
        IRepository<SitePv, Guid> pvs,
        IRepository<SitePvPoint, Guid> points,
        INumberSequenceService numbers,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _pvs = pvs;
        _points = points;
        _numbers = numbers;
        _unitOfWork = unitOfWork;
    }

    /// <summary>Les PV d'un chantier, les plus récents d'abord.</summary>
    public async Task<List<SitePvDto>> GetAsync(CarrierRef carrier)
    {
        // Read without tracking, for display only; ties on the same date fall back to the higher
        // number first.
        return (await _pvs.GetAll()
                .AsNoTracking()
                .Include(pv => pv.Points)
                .Where(pv => pv.CarrierType == carrier.Kind && pv.CarrierId == carrier.Id)
                .OrderByDescending(pv => pv.Date)
                .ThenByDescending(pv => pv.Number)
                .ToListAsync())
            .Select(Map).ToList();
    }

    /// <summary>Enregistrer un PV : un numéro à sa création, les points remplacés à chaque enregistrement.</summary>
    public async Task<SitePvDto> SaveAsync(SaveSitePvDto input)
    {
        if (input.Carrier == null)
            throw new AppException("PvNeedsCarrier");
        if (string.IsNullOrWhiteSpace(input.Subject))
            throw new AppException("PvNeedsSubject");

        // Blank points are dropped before the check, so a PV whose points are all blank is refused
        // just like one with no points.
        var points = input.Points.Where(point => !string.IsNullOrWhiteSpace(point.Text)).ToList();
        if (points.Count == 0)
            throw new AppException("PvNeedsPoints");

        // An empty Id means a new PV; a non-empty Id that matches nothing also falls through to
        // creation below.
        var pv = input.Id == Guid.Empty
            ? null
            : await _pvs.FirstOrDefaultAsync(candidate => candidate.Id == input.Id);
        // Runs before the branch, so the row-version check applies to an existing PV; with a null
        // PV it has nothing to compare.
        ConcurrencyArming.ArmFor(_pvs, pv, input);

        if (pv == null)
        {
            pv = new SitePv
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                // Le numéro naît au premier enregistrement ; ensuite il ne bouge plus.
                Number = await _numbers.NextAsync("PV"),
            };
            pv.SetCarrier(input.Carrier);
            await _pvs.InsertAsync(pv);
        }
        // Only the day part is kept; the time is dropped.
        pv.Date = input.Date.Date;
        pv.Subject = input.Subject.Trim();
        // Whitespace-only attendees are stored as null rather than as an empty string.
        pv.Attendees = string.IsNullOrWhiteSpace(input.Attendees) ? null : input.Attendees.Trim();

        // L'enregistrement remplace les points.
        var olds = await _points.GetAll().Where(point => point.PvId == pv.Id).ToListAsync();
        foreach (var old in olds)
            await _points.DeleteAsync(old);

        var nouveaux = points.Select((point, rank) => new SitePvPoint
        {
            Id = Guid.NewGuid(),
            CompanyId = pv.CompanyId,
            PvId = pv.Id,
            Rank = rank,
            IsDecision = point.IsDecision,
            Text = point.Text.Trim(),
        }).ToList();
        foreach (var nouveau in nouveaux)
            await _points.InsertAsync(nouveau);

        await _unitOfWork.SaveChangesAsync();

        // The loaded Points collection still reflects the old state, so the new list is assigned
        // before mapping the return value.
        pv.Points = nouveaux;
        return Map(pv);
    }

    /// <summary>Supprimer un PV et ses points.</summary>
    public async Task DeleteAsync(Guid id)
    {
        // Points are loaded with the PV so they are tracked when the PV is deleted.
        var pv = await LoadAsync(id);
        await _pvs.DeleteAsync(pv);
        await _unitOfWork.SaveChangesAsync();
    }

    private async Task<SitePv> LoadAsync(Guid id)
    {
        return await _pvs.GetAll()
                   .Include(pv => pv.Points)
                   .FirstOrDefaultAsync(pv => pv.Id == id)
               ?? throw new AppException("PvNotFound");
    }

    private static SitePvDto Map(SitePv pv) => new()
    {
        Id = pv.Id,
        RowVersion = pv.RowVersion,
        Number = pv.Number,
        Carrier = pv.Carrier,
        Date = pv.Date,
        Subject = pv.Subject,
        Attendees = pv.Attendees,
        Points = pv.Points
            .OrderBy(point => point.Rank)
            .Select(point => new SitePvPointDto { Text = point.Text, IsDecision = point.IsDecision })
            .ToList(),
    };
}
