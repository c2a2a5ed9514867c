/*
 * Immutable record wrapping a single reserve as a context value.
 */
using CytaVex.Sav;

namespace CytaVex.Modules.Sav.ViewModels;

public sealed record ReserveAssignmentContext(ReserveDto Reserve);
