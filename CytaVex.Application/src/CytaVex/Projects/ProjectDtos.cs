using System;

namespace CytaVex.Projects;

/// <summary>
/// UI-Stock-Block: Anzahl der Lots je Sales-Status (Available/Booked/Sold)
/// in einem Projekt.
/// </summary>
public sealed class ProjectStockDto
{
    public int Available { get; set; }

    public int Booked { get; set; }

    public int Sold { get; set; }

    /// <summary>
    /// Computed on each read and never stored, from these three counts only; e.g. 4 available, 2
    /// booked and 6 sold give 12.
    /// </summary>
    public int Total => Available + Booked + Sold;
}

/// <summary>Ergebnis eines Staffel-Durchlaufs (Preise werden vergeben).</summary>
public class TariffRunDto
{
    /// <summary>Lots, die den Preis erhalten haben.</summary>
    public int Applied { get; set; }

    /// <summary>Nicht preisbare Lots, die übersprungen wurden.</summary>
    public int SkippedNotAvailable { get; set; }
}

/// <summary>
/// Ergebnis einer Umbuchung eines Verkaufs auf ein Ziel-Lot.
/// </summary>
public sealed class LotTransferResultDto
{
    /// <summary>Übertragener bereits bezahlter Betrag.</summary>
    public decimal PaidMoved { get; set; }

    /// <summary>Neuer Verkaufspreis des Ziel-Lots.</summary>
    public decimal TargetPrice { get; set; }

    /// <summary>Im Ziel-Verkauf noch offen.</summary>
    public decimal RemainingDue { get; set; }

    /// <summary>Überzahlung im Ziel-Verkauf.</summary>
    public decimal Overpaid { get; set; }
}

/// <summary>
/// Ein wählbares Ziel für eine Umbuchung.
/// </summary>
public sealed class TransferTargetDto
{
    public Guid Id { get; set; }

    /// <summary>
    /// Starts as empty, so a target created without a name still has a non-null Name.
    /// </summary>
    public string Name { get; set; } = string.Empty;
}
