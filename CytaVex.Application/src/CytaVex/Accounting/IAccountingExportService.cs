using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

/// <summary>
/// Export FEC (Fichier des Écritures Comptables) d'un exercice.
/// </summary>
public interface IAccountingExportService
{
    /// <param name="year">
    /// Exercice à exporter.
    /// </param>
    Task<AccountingExportDto> BuildFecAsync(int year);
}
