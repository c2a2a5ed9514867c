/*
 * Holds one expense as read-only display data for a grid row, pairing the domain object with
 * ready-made texts, flags and status keys.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Formatting;
using CytaVex.Hr;

namespace CytaVex.Modules.Hr.ViewModels;

/// <summary>Ligne aplatie d'une depense pour la DataGrid.</summary>
public sealed class ExpenseRow
{
    /// <summary>La ligne du domaine derriere la cellule.</summary>
    public ExpenseDto Dto { get; }

    /// <summary>
    /// Every property is get-only, so a row's values stay fixed once it exists; showing a changed
    /// expense takes a new row.
    /// </summary>
    public string EmployeeName { get; }
    public string CategoryName { get; }
    public string DateText { get; }
    public string AmountText { get; }
    public string Note { get; }
    public bool HasNote { get; }
    public bool IsImputed { get; }
    public bool HasJustification { get; }
    /// <summary>Montant au-dessus du plafond.</summary>
    public bool IsOverCeiling { get; }
    /// <summary>
    /// The status comes as a label plus two string keys, not as color values.
    /// </summary>
    public string StatusLabel { get; }
    public string StatusBgKey { get; }
    public string StatusFgKey { get; }
    public bool CanReimburse { get; }
    public bool CanReject { get; }
    public string RejectionText { get; }
    public bool HasRejection { get; }
}
