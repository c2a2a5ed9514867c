/*
 * Declares two ways to handle a purchase order's document: open it, with no result, or build it
 * into a DocumentResult.
 */
using CytaVex.Authorization;
using CytaVex.Files;
using CytaVex.MultiTenancy;
using CytaVex.Print.Documents;
using CytaVex.Projects;
using Mapster;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

public interface IPurchaseOrderDocumentService
{
    Task OpenAsync(PurchaseOrderDto order);
    Task<DocumentResult> BuildAsync(PurchaseOrderDto order);
}
