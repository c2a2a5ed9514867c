namespace CytaVex.Accounting;
/// <summary>La ventilation d’un compte client ou fournisseur par tranche d’ancienneté : les mouvements non lettrés sont soldés dans l’ordre des dates, les restes sont datés ; ce qui dépasse tout est « au-delà de 90 jours ».</summary>
public class AgedBalanceRow
{
   public string Code { get; init; } = string.Empty;
   public string Name { get; init; } = string.Empty;
   public decimal Current { get; set; }
   public decimal Days60 { get; set; }
   public decimal Days90 { get; set; }
   public decimal Older { get; set; }
   /// <summary>
   /// Total is always the sum of the four buckets, never stored separately.
   /// </summary>
   public decimal Total => Current + Days60 + Days90 + Older;
   public string CurrentText => Current.ToString("N2");
   public string Days60Text => Days60.ToString("N2");
   public string Days90Text => Days90.ToString("N2");
   public string OlderText => Older.ToString("N2");
   public string TotalText => Total.ToString("N2");
   /// <summary>
   /// Only a positive Older amount counts; a negative one does not set the flag.
   /// </summary>
   public bool HasOld => Older > 0;
}

public static class AgedBalance
{
   public static List<AgedBalanceRow> Compute(IEnumerable<AgedLine> lines, DateTime asOf)
   {
      var result = new List<AgedBalanceRow>();
      // Comptes fournisseurs (40) et clients (41) non lettrés, regroupés par compte et ventilés de date à date.
      foreach (var group in lines.Where(l => !l.IsLettered && (l.Code.StartsWith("40") || l.Code.StartsWith("41"))).GroupBy(l => (l.Code, l.Name)).OrderBy(g => g.Key.Code, StringComparer.Ordinal))
      {
         // 411 : les débits vieillissent, soldés par les crédits ; 401 : l’inverse.
         var isReceivable = group.Key.Code.StartsWith("41");
         var ordered = group.OrderBy(l => l.Date).ToList();
         // All settling amounts are pooled and consumed oldest first: with debits 100 then 50 and
         // credits 120, the first is cleared and 30 remains on the second.
         var credit = ordered.Sum(l => isReceivable ? l.Credit : l.Debit);
         var row = new AgedBalanceRow { Code = group.Key.Code, Name = group.Key.Name };
         foreach (var entry in ordered)
         {
            var debit = isReceivable ? entry.Debit : entry.Credit;
            // Lines with no aging-side amount only feed the pool above.
            if (debit <= 0)
            {
               continue;
            }
            var settled = Math.Min(debit, credit);
            credit -= settled;
            var rest = debit - settled;
            if (rest <= 0)
            {
               continue;
            }
            // Ages are counted in whole days from the date parts, so the time of day is ignored;
            // 30 days is still Current, 31 goes to Days60.
            var days = (asOf.Date - entry.Date.Date).Days;
            if (days <= 30)
            {
               row.Current += rest;
            }
            else if (days <= 60)
            {
               row.Days60 += rest;
            }
            else if (days <= 90)
            {
               row.Days90 += rest;
            }
            else
            {
               row.Older += rest;
            }
         }
         // Fully settled accounts are left out; a pool exceeding all aging amounts leaves no row.
         if (row.Total != 0)
         {
            result.Add(row);
         }
      }
      return result;
   }
}
