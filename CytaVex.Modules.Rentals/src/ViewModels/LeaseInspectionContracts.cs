/*
 * Two immutable records: which lease and inspection kind an inspection panel opens for, and a
 * room-condition value paired with its display label.
 */
using System;
using CytaVex.Rentals;

namespace CytaVex.Modules.Rentals.ViewModels;

public sealed record LeaseInspectionContext(Guid LeaseId, string LeaseNumber, InspectionKind Kind);
public sealed record RoomConditionOption(RoomCondition Value, string Label);
