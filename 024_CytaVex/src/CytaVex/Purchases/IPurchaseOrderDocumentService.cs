using CytaVex.Authorization;
using CytaVex.EFCore;
using CytaVex.Files;
using CytaVex.Files.Locations;
using CytaVex.LookupModels;
using CytaVex.MultiTenancy;
using CytaVex.Print.Documents;
using CytaVex.Print.Products;
using CytaVex.Projects;
using CytaVex.Suppliers.Domain;
using Mapster;
using Microsoft.EntityFrameworkCore;
using Platform.Configuration;

namespace CytaVex.Purchases;

/// <summary>
/// Renders a purchase order document: BuildAsync returns the result, and OpenAsync takes the same
/// order DTO.
/// </summary>
public interface IPurchaseOrderDocumentService
{
    Task OpenAsync(PurchaseOrderDto order);
    Task<DocumentResult> BuildAsync(PurchaseOrderDto order);
}
