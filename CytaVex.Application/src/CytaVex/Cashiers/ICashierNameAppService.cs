/*
 * Cashier names are handled in two ways: create, read, update and delete on the CashierName
 * entity, and DTO-based calls that take plain names. GetDefaultCashierName returns an optional id.
 */
using CytaVex.Cashiers.Dtos;
using CytaVex.Domain;

namespace CytaVex.Cashiers;

/// <summary>Noms de caisse.</summary>
public interface ICashierNameAppService
{
    Task<CashierName> GetAsync(Guid id);

    Task<PagedResultDto<CashierName>> GetAllAsync(PagedInputDto input);

    Task<CashierName> CreateAsync(CashierName input);

    Task UpdateAsync(CashierName input);

    Task DeleteAsync(Guid id);

    Task<List<CashierNameDto>> GetAllCashierNameDto();

    Task<CashierNameDto> CreateAsync(string name);

    /// <summary>
    /// Takes both the current name and the new name, along with the id.
    /// </summary>
    Task<CashierNameDto> UpdateAsync(Guid id, string currentName, string newName);

    Task<Guid?> GetDefaultCashierName();
}
