/*
 * Manages per-company templates of construction phases and turns a template into scheduled phases
 * on a carrier. Every read goes through GetAllAsync, which first seeds any missing system
 * templates and then joins templates to their phases in memory. SaveAsync validates the input,
 * inserts or updates the template, replaces all of its phase rows and then reads it back through
 * GetAllAsync. ApplyToCarrierAsync reads through GetAllAsync too and lays the phases end to end
 * from a start date; each write is committed by one SaveChangesAsync on the unit of work.
 */
using CytaVex.Carriers;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>
/// Modèles de phases de construction + création d'une construction à partir d'un modèle.
/// </summary>
public class ConstructionTemplateAppService(
    IRepository<ConstructionTemplate, Guid> templates,
    IRepository<ConstructionTemplatePhase, Guid> templatePhases,
    IRepository<ConstructionPhase, Guid> phases,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), IConstructionTemplateAppService
{
    private readonly IRepository<ConstructionTemplate, Guid> _templates = templates;
    private readonly IRepository<ConstructionTemplatePhase, Guid> _templatePhases = templatePhases;
    private readonly IRepository<ConstructionPhase, Guid> _phases = phases;

    public async Task<List<ConstructionTemplateDto>> GetAllAsync()
    {
        // Seeding runs on every read and may write before the query, so SaveAsync and
        // ApplyToCarrierAsync can trigger it through this method.
        await EnsureSystemTemplatesAsync();
        var templates = await _templates.GetAll().AsNoTracking()
            .OrderByDescending(t => t.IsSystem).ThenBy(t => t.Name).ToListAsync();
        // All template phases are loaded in one query and grouped by TemplateId in memory, instead
        // of one query per template.
        var phases = await _templatePhases.GetAll().AsNoTracking().ToListAsync();
        return templates.Select(t => new ConstructionTemplateDto
        {
            Id = t.Id,
            Name = t.Name,
            Description = t.Description,
            IsSystem = t.IsSystem,
            Phases = phases.Where(p => p.TemplateId == t.Id).OrderBy(p => p.Order)
                .Select(p => new ConstructionTemplatePhaseDto
                {
                    Id = p.Id, Name = p.Name, Order = p.Order, Weight = p.Weight, DurationDays = p.DurationDays
                }).ToList()
        }).ToList();
    }

    public async Task<ConstructionTemplateDto> SaveAsync(ConstructionTemplateDto input)
    {
        if (string.IsNullOrWhiteSpace(input.Name))
            throw new AppException("Un modèle porte un nom.");
        if (input.Phases.Count == 0)
            throw new AppException("Un modèle sans phase ne sert à rien.");
        var total = input.Phases.Sum(p => p.Weight);
        // A tolerance of 0.01 allows rounded splits. For example, 33.33 × 3 = 99.99 passes, but
        // 99.98 fails because it is 0.02 away.
        if (Math.Abs(total - 100m) > 0.01m)
            throw new AppException($"La somme des poids du modèle doit faire 100 % ; elle fait {total:N2} %.");
        if (input.Phases.Any(p => p.DurationDays < 0))
            throw new AppException("Une durée ne peut pas être négative.");

        // An empty id or an id that is not found both create a template with a fresh Guid, so an
        // unknown client id is never reused.
        var template = input.Id == Guid.Empty
            ? null
            : await _templates.GetAll().FirstOrDefaultAsync(t => t.Id == input.Id);
        if (template == null)
        {
            // IsSystem is not set here, so only seeding produces system templates.
            template = new ConstructionTemplate { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId };
            await _templates.InsertAsync(template);
        }
        template.Name = input.Name.Trim();
        template.Description = input.Description?.Trim();

        // On remplace les phases du modèle : plus simple, une seule source de vérité.
        var existing = await _templatePhases.GetAll().Where(p => p.TemplateId == template.Id).ToListAsync();
        // The deletions and the inserts below stay pending until SaveChangesAsync, so the phase
        // replacement is committed in one save.
        foreach (var p in existing) await _templatePhases.DeleteAsync(p);

        // Orders are renumbered contiguously from 0 in the sorted input order. For example, input
        // orders 5, 10, 20 become 0, 1, 2.
        var order = 0;
        foreach (var p in input.Phases.OrderBy(p => p.Order))
        {
            await _templatePhases.InsertAsync(new ConstructionTemplatePhase
            {
                Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId, TemplateId = template.Id,
                Name = p.Name.Trim(), Order = order++, Weight = p.Weight, DurationDays = p.DurationDays
            });
        }
        await unitOfWork.SaveChangesAsync();
        // Reading back returns the trimmed names and the renumbered orders, not the raw input.
        return (await GetAllAsync()).First(t => t.Id == template.Id);
    }

    public async Task DeleteAsync(Guid id)
    {
        var template = await _templates.GetAll().FirstOrDefaultAsync(t => t.Id == id)
                       ?? throw new AppException("Modèle introuvable.");
        if (template.IsSystem)
            throw new AppException("Un modèle fourni ne se supprime pas : il peut être modifié, mais il doit rester proposé.");
        // Phase rows are removed together with their template in the same save, so no phase is
        // left pointing at a deleted template.
        var phases = await _templatePhases.GetAll().Where(p => p.TemplateId == id).ToListAsync();
        foreach (var p in phases) await _templatePhases.DeleteAsync(p);
        await _templates.DeleteAsync(template);
        await unitOfWork.SaveChangesAsync();
    }

    public async Task<int> ApplyToCarrierAsync(CarrierRef carrier, Guid templateId, DateTime startDate)
    {
        // Any existing phase on the carrier blocks the call, and this check runs before the
        // template is looked up.
        if (await _phases.GetAll().AsNoTracking()
                .AnyAsync(p => p.CarrierType == carrier.Kind && p.CarrierId == carrier.Id))
            throw new AppException("Ce chantier a déjà des phases : un modèle ne s'applique qu'à un chantier vierge.");

        var template = (await GetAllAsync()).FirstOrDefault(t => t.Id == templateId)
                       ?? throw new AppException("Modèle introuvable.");

        // Phases planifiées en séquence à partir de la date de début, chacune selon sa durée.
        var cursor = startDate.Date;
        foreach (var p in template.Phases.OrderBy(p => p.Order))
        {
            // A duration of d covers d calendar days, both ends included. For example, start D
            // with 3 days ends on D+2 and the next phase starts on D+3. A duration of 0 or 1 gives
            // a one-day phase whose start equals its end.
            var end = cursor.AddDays(Math.Max(p.DurationDays - 1, 0));
            var phase = new ConstructionPhase
            {
                Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId,
                Name = p.Name, Order = p.Order, Weight = p.Weight,
                PlannedStart = cursor, PlannedEnd = end, ProgressPercent = 0
            };
            phase.SetCarrier(carrier);
            await _phases.InsertAsync(phase);
            cursor = end.AddDays(1);
        }
        await unitOfWork.SaveChangesAsync();
        // The count of phases created for the carrier, which is 0 for a template without phases.
        return template.Phases.Count;
    }

    /// <summary>Maintient à jour les modèles fournis (voir <see cref="SystemConstructionTemplates"/>) :
    /// nouveaux modèles ajoutés, existants laissés intacts (l'utilisateur peut les modifier).</summary>
    private async Task EnsureSystemTemplatesAsync()
    {
        // Without a current company nothing is seeded.
        if (CurrentCompany.CompanyId == null) return;
        var existing = await _templates.GetAll().AsNoTracking()
            .Where(t => t.IsSystem).Select(t => t.Name).ToListAsync();
        // Matching is by name only. If a system template is renamed, its original name counts as
        // missing and a fresh copy is inserted on the next read.
        var missing = SystemConstructionTemplates.All.Where(t => !existing.Contains(t.Name)).ToList();
        if (missing.Count == 0) return;
        foreach (var (_, name, description, phases) in missing)
        {
            var template = new ConstructionTemplate
            {
                Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId,
                Name = name, Description = description, IsSystem = true
            };
            await _templates.InsertAsync(template);
            var order = 0;
            // Phase orders start at 0 in the listed sequence, matching the numbering that
            // SaveAsync produces.
            foreach (var (_, phaseName, weight, duration) in phases)
                await _templatePhases.InsertAsync(new ConstructionTemplatePhase
                {
                    Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId, TemplateId = template.Id,
                    Name = phaseName, Order = order++, Weight = weight, DurationDays = duration
                });
        }
        await unitOfWork.SaveChangesAsync();
    }
}
