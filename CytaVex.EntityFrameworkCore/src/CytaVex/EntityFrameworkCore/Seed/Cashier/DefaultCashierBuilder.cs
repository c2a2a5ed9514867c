using Microsoft.EntityFrameworkCore;
using CytaVex.Cashiers;

namespace CytaVex.EntityFrameworkCore.Seed.Cashier
{
    /// <summary>
    /// Seeds the default cash register, the one payments go to when none is chosen.
    /// </summary>
    public class DefaultCashierBuilder
    {
        private const string DefaultName = "Caisse principale";

        private readonly PlatformDbContext _context;

        public DefaultCashierBuilder(PlatformDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            // Any default register, even one renamed since, counts as present.
            if (_context.Set<CashierName>().IgnoreQueryFilters().Any(c => c.IsDefault))
                return;

            _context.Set<CashierName>().Add(new CashierName { Name = DefaultName, IsDefault = true });
            _context.SaveChanges();
        }
    }
}
