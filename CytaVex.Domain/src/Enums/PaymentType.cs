namespace CytaVex.Enums
{
    /// <summary>
    /// How a buyer pays a unit or an instalment.
    /// </summary>
    public enum PaymentType
    {
        Cash,
        Cheque,
        Transfer,
        Credit,
        ChequeDeBanque,
        Loan,

        // Other name the callers give the same value.
        BankTransfer = Transfer,
    }
}
