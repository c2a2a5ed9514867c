using Microsoft.EntityFrameworkCore;
using CytaVex.Accounting;

namespace CytaVex.EntityFrameworkCore.Seed.Accounting
{
    /// <summary>
    /// Seeds the reference VAT rates (AlgerianRates) of every company that has none, as
    /// VatRateService does on first use.
    /// </summary>
    public class DefaultVatRatesBuilder
    {
        private readonly PlatformDbContext _context;

        public DefaultVatRatesBuilder(PlatformDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            foreach (var companyId in SeedCompanies.Of(_context))
            {
                // Any row, retired ones included, counts as seeded.
                if (_context.Set<VatRateSetting>().IgnoreQueryFilters().Any(r => r.CompanyId == companyId))
                    continue;

                foreach (var (percent, name) in AlgerianRates.Named)
                {
                    _context.Set<VatRateSetting>().Add(new VatRateSetting
                    {
                        CompanyId = companyId,
                        Percent = percent,
                        Name = name,
                        EffectiveFrom = AlgerianRates.Always,
                    });
                }
            }
            _context.SaveChanges();
        }
    }
}
