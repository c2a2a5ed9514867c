/*
 * Returns, as an in-memory list, the ids of all companies not flagged as deleted.
 */
using CytaVex.Company;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaVex.EntityFrameworkCore.Seed
{
    internal static class SeedCompanies
    {
        public static List<Guid> Of(PlatformDbContext context)
        {
            return context.Companies
                .IgnoreQueryFilters()
                .Where(company => !company.IsDeleted)
                .Select(company => company.Id)
                .ToList();
        }
    }
}
