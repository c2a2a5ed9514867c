/*
 * Wraps one supplier due payment as read-only display text for a list row. Date and amount are
 * formatted, and method and status are turned into localizer keys. The status also drives three
 * display flags.
 */
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

public sealed class DuePaymentRow
{
    private SupplierDuePayment _payment;

    public DuePaymentRow(SupplierDuePayment payment)
    {
        _payment = payment;
    }

    public Guid PaymentId => _payment.Id;

    public string DateText => _payment.Date.ToString("dd/MM/yyyy");

    public string AmountText => Money.Format(_payment.Amount);

    /// <summary>
    /// The key is "Pay" followed by the method's name.
    /// </summary>
    public string MethodText => LanguageLocalizer.Instance["Pay" + _payment.Method];

    public string ReferenceText => string.IsNullOrWhiteSpace(_payment.Reference) ? "—" : _payment.Reference;

    public string StatusText => LanguageLocalizer.Instance["SupplierPaymentStatus_" + _payment.Status];

    public bool IsPending => _payment.Status == SupplierPaymentStatus.PendingApproval;

    /// <summary>
    /// Only executed payments can be cancelled, and only when the user holds the purchase-order
    /// update permission.
    /// </summary>
    public bool CanCancel => _payment.Status == SupplierPaymentStatus.Executed
                             && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");

    public bool IsCancelled => _payment.Status == SupplierPaymentStatus.Cancelled;
}
