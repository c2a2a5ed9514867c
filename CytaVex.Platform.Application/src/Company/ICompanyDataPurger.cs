using CytaVex.Domain;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System;
using CytaVex.Enums;

namespace CytaVex.Company;

/// <summary>
/// Efface les données d'une entreprise.
/// </summary>
public interface ICompanyDataPurger
{
    /// <summary>
    /// Erases the data of the given company.
    /// </summary>
    Task PurgeAsync(Guid companyId);
}
