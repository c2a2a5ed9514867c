namespace CytaVex.Modules.Ai.ViewModels;

/// <summary>Where a proposed action of the assistant stands, as its card shows it.</summary>
public enum ChatActionState
{
    /// <summary>Waiting for the user to confirm it.</summary>
    Proposed,
    /// <summary>Confirmed and running.</summary>
    Running,
    /// <summary>Run; the card shows its outcome.</summary>
    Settled,
    /// <summary>Cannot be run; the card shows a read-only note.</summary>
    Unavailable
}
