using System;
using System.Threading.Tasks;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Controls.Ai;
using CytaVex.Suppliers;

namespace CytaVex.Modules.Purchases.Services;

/// <summary>
/// Creates the supplier card a read document names when the firm has none: the heading's name,
/// contacts, address and tax numbers, as the document printed them.
/// </summary>
public class SupplierFromDocumentFactory(ISupplierAppService suppliers) : ISupplierFromDocumentFactory
{
    public async Task<CreatedSupplier> CreateAsync(ExtractedSupplier letterhead)
    {
        if (letterhead is not { CanPrefillCreation: true })
            return null;

        var created = await suppliers.CreateAsync(new Supplier
        {
            CompanyName = letterhead.CompanyName!.Trim(),
            Phone = letterhead.Phone,
            Fax = letterhead.Fax,
            Email = letterhead.Email,
            Website = letterhead.Website,
            CompanyAddress = letterhead.CompanyAddress,
            CompanyCity = letterhead.CompanyCity,
            Country = letterhead.Country,
            Tva = letterhead.Tva,
            Nis = letterhead.Nis,
            CompantRegistrationNumber = letterhead.CompantRegistrationNumber,
        });
        return new CreatedSupplier(created.Id, created.CompanyName);
    }
}
