using CytaVex.Domain;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// A company context held by the object itself; the migration and seeding context starts with
/// none, so its query filters and stamps follow whatever company is set on it.
/// </summary>
public sealed class CurrentCompany : ICurrentCompany
{
    public Guid? CompanyId { get; set; }
}
