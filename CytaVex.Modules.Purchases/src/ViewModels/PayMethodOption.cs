using CytaVex.Cashiers;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>Cashier payment mean drawable in this context — a (value, label) pair bound to the payment dropdown.</summary>
public sealed record PayMethodOption(CashierType Value, string Label);
