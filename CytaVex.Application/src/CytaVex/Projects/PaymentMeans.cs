using CytaVex.Enums;

namespace CytaVex.Cashiers;

/// <summary>
/// Translates between how a buyer pays an instalment (PaymentType) and the cash movement that
/// records it (CashierType): a cheque of any kind is a cheque, cash is cash, everything paid
/// through a bank (transfer, credit, loan) is a transfer.
/// </summary>
public static class PaymentMeans
{
    public static CashierType ToCashierType(this PaymentType paymentType) => paymentType switch
    {
        PaymentType.Cash => CashierType.Cash,
        PaymentType.Cheque or PaymentType.ChequeDeBanque => CashierType.Cheque,
        _ => CashierType.Transfer,
    };

    public static CashierType ToCashierType(this PaymentType? paymentType) =>
        (paymentType ?? PaymentType.Cash).ToCashierType();

    public static PaymentType ToPaymentType(this CashierType cashierType) => cashierType switch
    {
        CashierType.Cash => PaymentType.Cash,
        CashierType.Cheque => PaymentType.Cheque,
        _ => PaymentType.Transfer,
    };
}
