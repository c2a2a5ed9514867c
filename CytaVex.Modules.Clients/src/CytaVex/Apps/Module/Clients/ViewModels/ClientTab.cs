/*
 * Enumerates ten client tabs as values visible only inside this assembly.
 */
namespace CytaVex.Apps.Module.Clients.ViewModels;

internal enum ClientTab
{
    /// <summary>
    /// As the first member it has value zero, so default(ClientTab) is Overview.
    /// </summary>
    Overview,
    Activity,
    Matching,
    Deals,
    Properties,
    Transactions,
    Schedule,
    Invoices,
    Credit,
    Documents
}
