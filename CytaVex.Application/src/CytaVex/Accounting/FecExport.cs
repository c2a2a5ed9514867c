using System.Globalization;
namespace CytaVex.Accounting;
/// <summary>Compose l’export FEC : l’en-tête standard (18 colonnes), les montants au format français (virgule décimale, 2 décimales) et les dates AAAAMMJJ.</summary>
public static class FecExport
{
   /// <summary>L’en-tête obligatoire du FEC.</summary>
   public static readonly IReadOnlyList<string> Columns =
   [
      "JournalCode", "JournalLib", "EcritureNum", "EcritureDate", "CompteNum", "CompteLib", "CompAuxNum", "CompAuxLib",
      "PieceRef", "PieceDate", "EcritureLib", "Debit", "Credit", "EcritureLet", "DateLet", "ValidDate", "Montantdevise",
      "Idevise"
   ];

   /// <summary>Un montant au format FEC : point remplacé par une virgule, 2 décimales, sans séparateur de milliers.</summary>
   public static string Amount(decimal value)
   {
      // Invariant culture pins the dot before it becomes a comma, so output never depends on
      // server locale; 1234.5 gives "1234,50", -3 gives "-3,00".
      return value.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
   }

   /// <summary>Une date au format FEC : AAAAMMJJ (vide si absente).</summary>
   public static string Date(DateTime? value)
   {
      // A null date yields an empty cell, as needed for unlettered lines in DateLet.
      return value?.ToString("yyyyMMdd", CultureInfo.InvariantCulture) ?? string.Empty;
   }

   /// <summary>Le code et le libellé d’un journal CytaVex.</summary>
   public static (string Code, string Name) Journal(JournalCode code)
   {
      // Any journal not listed, including values added later to the enum, falls into "OD".
      return code switch
      {
         JournalCode.Cash => ("CA", "Caisse"),
         JournalCode.Bank => ("BQ", "Banque"),
         JournalCode.Sales => ("VE", "Ventes"),
         JournalCode.Purchases => ("AC", "Achats"),
         _ => ("OD", "Opérations diverses")
      };
   }
}
