using System;
using CytaVex.Domain;

namespace CytaVex.Company;

/// <summary>
/// Base of the entities that belong to one company: full audit fields, soft delete, rowversion,
/// and the company they belong to. The DbContext filters them by the current company.
/// </summary>
public abstract class CompanyEntityBase<TKey> : FullAuditedEntity<TKey>, ICompanyEntity
{
    public Guid? CompanyId { get; set; }

    public Company Company { get; set; }
}

/// <summary>
/// Same base as <see cref="CompanyEntityBase{TKey}"/>, under the name some entities use.
/// </summary>
public abstract class FullAuditedCompanyEntity<TKey> : CompanyEntityBase<TKey>
{
}
