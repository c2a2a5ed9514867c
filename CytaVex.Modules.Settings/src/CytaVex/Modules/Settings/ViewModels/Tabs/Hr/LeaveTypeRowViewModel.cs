/*
 * Holds one leave type's three editable values beside the values it was loaded with, so that
 * changed rows can be told apart.
 */
namespace CytaVex.Modules.Settings.ViewModels.Tabs.Hr;

using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

/// <summary>Editable row of the leave-type catalogue grid.</summary>
public class LeaveTypeRowViewModel : ReactiveObject
{
    [Reactive] public string Name { get; set; } = string.Empty;

    [Reactive] public bool CountsAgainstBalance { get; set; }

    [Reactive] public bool IsActive { get; set; }

    public required Guid Id { get; init; }

    public required string OriginalName { get; init; }

    public required bool OriginalCounts { get; init; }

    public required bool OriginalActive { get; init; }

    /// <summary>
    /// True when any editable value differs from its original; a name that is edited and then
    /// restored counts as unchanged.
    /// </summary>
    public bool IsDirty => Name != OriginalName || CountsAgainstBalance != OriginalCounts || IsActive != OriginalActive;
}
