using System;
using System.Collections.Generic;
using CytaVex.Modularity;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases;

/// <summary>
/// The purchases' quick actions: on a supplier, triage its overdue dues.
/// </summary>
public static class PurchasesAiActions
{
    public static IEnumerable<IAiQuickAction> Build(Func<ISupplierDueAppService> dues)
        => [new AnalyseOverdueAction(dues)];
}
