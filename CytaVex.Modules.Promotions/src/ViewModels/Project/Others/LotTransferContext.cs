/*
 * Immutable record holding a source apartment Guid and an optional name.
 */
using System;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Others
{
    public sealed record LotTransferContext(Guid SourceApartmentId, string? SourceName);
}
