using System;
using System.Threading.Tasks;

namespace CytaVex.Company
{
    /// <summary>
    /// Verrou optionnel du registre de pays, miroir de <c>ICompanyDeactivationLock</c>.
    /// Une table commerciale implemente cette interface a cote de son
    /// <see cref="ICompanyEntity"/> pour empecher l'ajout ou la modification d'un document
    /// de societe selon son pays.
    /// </summary>
    public interface ICompanyCountryLock
    {
        /// <summary>
        /// Raison pour laquelle <paramref name="companyId"/> est verrouillee par son pays, ou
        /// <c>null</c> si rien ne l'empeche.
        /// </summary>
        Task<string?> ReasonCountryIsFrozenAsync(Guid companyId);
    }
}
