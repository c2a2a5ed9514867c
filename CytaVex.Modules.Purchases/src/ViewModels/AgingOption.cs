/*
 * Pairs an optional due-aging value with its display label.
 */
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// As a record, equality compares both Value and Label.
/// </summary>
public sealed record AgingOption(DueAging? Value, string Label);
