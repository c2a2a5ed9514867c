/*
 * Enumerates five supplier tab choices, numbered zero to four in order.
 */
namespace CytaVex.Apps.Module.Suppliers.ViewModels
{
    /// <summary>
    /// Overview is zero, so an unset value defaults to it.
    /// </summary>
    internal enum SupplierTab { Overview, Activity, Purchases, History, Documents }
}
