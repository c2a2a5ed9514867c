/*
 * Record holding one invoice identifier, compared by value.
 */
namespace CytaVex.Modules.Cashier.ViewModels;

public sealed record InvoiceReceiptContext(Guid InvoiceId);
