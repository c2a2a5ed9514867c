/*
 * Holds one statement line's code, name and amount, shown as a whole percentage share and a bar at
 * least two units wide.
 */
using System;
using CytaVex.Apps.MVVM.Services.Data;

namespace CytaVex.Modules.Accounting.ViewModels;

public sealed class StatementLine
{
    public string Code { get; init; } = "";
    public string Name { get; init; } = "";
    public decimal Amount { get; init; }
    public double Share { get; set; }

    public double BarWidth => Math.Max(2, Share * 160);
    public string AmountText => Money.Exact(Amount);
    public string ShareText => $"{Share:P0}";
}
