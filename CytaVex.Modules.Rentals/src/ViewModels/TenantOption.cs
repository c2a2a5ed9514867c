/*
 * Immutable record pairing a Guid identifier with a name; instances compare by value.
 */
using System;

namespace CytaVex.Modules.Rentals.ViewModels;

public sealed record TenantOption(Guid Id, string Name);
