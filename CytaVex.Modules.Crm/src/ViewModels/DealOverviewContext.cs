/*
 * Immutable positional record carrying one deal Guid, compared by value.
 */
using System;

namespace CytaVex.Apps.Module.Crm.ViewModels;

public sealed record DealOverviewContext(Guid DealId);
