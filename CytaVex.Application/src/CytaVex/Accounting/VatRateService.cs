using Microsoft.EntityFrameworkCore;
using CytaVex;
using CytaVex.Domain;

namespace CytaVex.Accounting;

/// <summary>
/// Gère l'historique des taux. Il se charge seul la première fois: on pré-remplit les taux
/// aux normes algériennes, toujours en vigueur sauf à les retirer.
/// </summary>
public class VatRateService(
    IRepository<VatRateSetting, Guid> repository,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : CrudAppServiceBase<VatRateSetting, VatRateSetting, Guid>(repository, unitOfWork, currentUser, currentCompany), IVatRateService
{
    /// <summary>
    /// Les taux utilisables à une date: tous ceux en vigueur ce jour-là
    /// (un taux retiré reste valable pour les opérations antérieures à son retrait).
    /// </summary>
    public async Task<IReadOnlyList<int>> GetRatesOnAsync(DateTime date)
    {
        await EnsureSeededAsync();
        var day = date.Date;

        var rates = await Repository.GetAll()
            .AsNoTracking()
            .Where(r => r.EffectiveFrom <= day && (r.EffectiveTo == null || r.EffectiveTo >= day))
            .Select(r => r.Percent)
            .Distinct()
            .OrderByDescending(p => p)
            .ToListAsync();

        // When no rate covers the day, for example all were retired before it, the default
        // percents are returned rather than an empty list.
        return rates.Count > 0 ? rates : AlgerianRates.Percents;
    }

    public async Task<List<VatRateSetting>> GetAllAsync()
    {
        await EnsureSeededAsync();

        return await Repository.GetAll()
            .AsNoTracking()
            .OrderByDescending(r => r.EffectiveFrom)
            .ThenByDescending(r => r.Percent)
            .ToListAsync();
    }

    private async Task EnsureSeededAsync()
    {
        // Without a current company nothing is seeded, and callers fall back to the built-in
        // rates.
        if (CurrentCompany.CompanyId is null) return;

        // Any existing row, active or retired, counts as seeded, so retiring every default never
        // re-inserts them.
        if (await Repository.GetAll().AsNoTracking().AnyAsync())
        {
            return;
        }

        // The seeded rates start at AlgerianRates.Always with no end date, so they apply to every
        // past invoice until retired.
        foreach (var (percent, name) in AlgerianRates.Named)
        {
            await Repository.InsertAsync(new VatRateSetting
            {
                Percent = percent,
                Name = name,
                EffectiveFrom = AlgerianRates.Always
            });
        }

        await CommitAsync();
    }

    /// <summary>
    /// Un nouveau taux entre en vigueur à une date; les opérations antérieures continuent
    /// d'utiliser l'ancien (le taux se choisit tel qu'il s'appliquait à la date de la facture).
    /// </summary>
    public async Task<VatRateSetting> AddAsync(int percent, string? name, DateTime effectiveFrom)
    {
        if (percent is < 0 or > 100)
        {
            throw new AppException("Un taux de TVA se situe entre 0 et 100 %.");
        }

        var setting = new VatRateSetting
        {
            Percent = percent,
            Name = string.IsNullOrWhiteSpace(name) ? $"{percent} %" : name.Trim(),
            EffectiveFrom = effectiveFrom.Date
        };

        await Repository.InsertAsync(setting);
        await CommitAsync();
        return setting;
    }

    /// <summary>
    /// Cesse l'application d'un taux après une date: ce dernier jour est encore couvert.
    /// </summary>
    public async Task RetireAsync(Guid id, DateTime lastDay)
    {
        var setting = await Repository.GetAsync(id);

        // Equal dates are allowed, giving a rate that is valid for that single day only.
        if (lastDay.Date < setting.EffectiveFrom)
        {
            throw new AppException("Un taux ne peut pas cesser de s'appliquer avant sa date d'entrée en vigueur.");
        }

        setting.EffectiveTo = lastDay.Date;
        await Repository.UpdateAsync(setting);
        await CommitAsync();
    }
}
