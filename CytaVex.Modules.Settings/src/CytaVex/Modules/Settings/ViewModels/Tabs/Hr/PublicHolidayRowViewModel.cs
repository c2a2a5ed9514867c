namespace CytaVex.Modules.Settings.ViewModels.Tabs.Hr;

using System;
using CytaVex.Formatting;

/// <summary>One immutable public-holiday row in the grid.</summary>
public class PublicHolidayRowViewModel
{
    public required Guid Id { get; init; }

    public required DateTime Date { get; init; }

    public required string Name { get; init; }

    public required bool IsMovable { get; init; }

    /// <summary>The date as it is displayed.</summary>
    public string DateText => FrenchTypography.LongDate(Date);
}
