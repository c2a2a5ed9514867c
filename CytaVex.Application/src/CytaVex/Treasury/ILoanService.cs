using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Treasury;

/// <summary>
/// Loans, their amortisation schedules and postings.
/// </summary>
public interface ILoanService
{
    Task<List<LoanDto>> GetAllAsync();
    Task<LoanDto> GetAsync(Guid id);
    Task<LoanDto> SaveAsync(LoanDto input);
    Task DeleteAsync(Guid id);

    /// <summary>Le plan d'amortissement du prêt.</summary>
    Task<List<LoanScheduleRowDto>> GetScheduleAsync(Guid id);

    /// <summary>Les remboursements anticipés enregistrés à ce jour.</summary>
    Task<List<EarlyRepaymentDto>> GetEarlyRepaymentsAsync(Guid id);

    /// <summary>
    /// Poste l'opération de mise à disposition du prêt.
    /// </summary>
    Task PostDisbursementAsync(Guid id);

    /// <summary>Poste les échéances dues du prêt, ou de tous les prêts.</summary>
    Task<LoanPostingRunDto> PostDueAsync(DateTime asOf, Guid? loanId = null);

    /// <summary>
    /// Rembourse par anticipation et régénère le plan restant.
    /// </summary>
    Task<List<LoanScheduleRowDto>> RepayEarlyAsync(Guid id, DateTime date, decimal amount, LoanEarlyRepaymentEffect? effect = null);

    /// <summary>
    /// Les mouvements de prêts à venir jusqu'à la date donnée, pour la trésorerie prévisionnelle.
    /// </summary>
    Task<List<LoanForecastLineDto>> GetUpcomingAsync(DateTime until);
}
