/*
 * Immutable record carrying one reserve identifier, compared by value.
 */
using System;

namespace CytaVex.Modules.Sav.ViewModels;

public sealed record ReserveDetailContext(Guid ReserveId);
