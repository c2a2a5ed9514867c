using System;

namespace CytaVex.Cashiers
{
    /// <summary>
    /// Status and portfolio of cheques taken at the cash desk.
    /// </summary>
    public interface IChequeService
    {
        /// <summary>Change le statut du chèque d'une opération de caisse.</summary>
        Task SetStatusAsync(Guid cashierId, ChequeStatus status);

        /// <summary>
        /// Cheques still outstanding.
        /// </summary>
        Task<OutstandingChequesDto> GetOutstandingAsync();

        /// <summary>Portefeuille de chèques.</summary>
        Task<ChequePortfolioDto> GetPortfolioAsync(int reminderDays, DateTime? today = null);
    }
}
