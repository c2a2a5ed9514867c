namespace CytaVex.Accounting;

/// <summary>Exercices comptables : indique si un exercice est clos et procède à sa clôture.</summary>
public interface IFiscalYearService
{
    /// <summary>
    /// Tells whether the given fiscal year is closed.
    /// </summary>
    Task<bool> IsClosedAsync(int year);

    /// <summary>Clôture l'exercice donné.</summary>
    Task<FiscalYearCloseResult> CloseYearAsync(int year);
}
