using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Scrutor;

namespace CytaVex.Cashiers;

/// <summary>
/// Cash desk position, counts and the recording of cash differences.
/// </summary>
public interface ICashPositionService
{
    /// <summary>Position de caisse à une date (par défaut aujourd'hui).</summary>
    Task<CashPositionDto> GetPositionAsync(DateTime? upTo = null);

    /// <summary>Compte les espèces à une date.</summary>
    Task<CashCountDto> CountAsync(DateTime date, decimal counted);

    /// <summary>Enregistre l'écart de caisse constaté.</summary>
    Task<Guid> RecordDifferenceAsync(DateTime date, decimal counted, string note = "");

    /// <summary>Enregistre un comptage de caisse.</summary>
    Task<CashCountRecordDto> SaveCountAsync(DateTime date, decimal counted, string note = "");

    /// <summary>
    /// The most recent counts; 30 by default.
    /// </summary>
    Task<List<CashCountRecordDto>> GetCountHistoryAsync(int take = 30);
}
