using System;

namespace CytaVex.Company.Services
{
    /// <summary>
    /// Société actuellement sélectionnée, fournie par la couche client et non
    /// par le token.
    /// </summary>
    public interface ICompanyContextService
    {
        /// <summary>
        /// Null means no company is selected.
        /// </summary>
        Guid? CurrentCompanyId { get; }

        /// <summary>
        /// Setting a new selection is what CompanyChanged reports to listeners.
        /// </summary>
        void SetCurrentCompanyId(Guid? companyId);

        Guid? GetCurrentCompanyId();

        event EventHandler<Guid?>? CompanyChanged;

        /// <summary>
        /// Levé quand les détails des sociétés doivent être rechargés, quand seul
        /// leur contenu change mais pas la sélection. Déclenché par
        /// <see cref="NotifyCompaniesDetailsChanged"/>.
        /// </summary>
        event EventHandler<Guid?>? CompaniesDetailsChanged;

        /// <summary>
        /// Raises CompaniesDetailsChanged without touching the current selection.
        /// </summary>
        void NotifyCompaniesDetailsChanged();
    }
}
