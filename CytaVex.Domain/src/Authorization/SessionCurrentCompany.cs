using System;
using CytaVex.Domain;

namespace CytaVex.Authorization;

/// <summary>Resolves the current <see cref="ICurrentCompany"/> from the ambient session state.</summary>
public class SessionCurrentCompany : ICurrentCompany
{
    private readonly IAppSession _session;

    public SessionCurrentCompany(IAppSession session)
    {
        _session = session;
    }

    /// <summary>Reads and writes the session's company, so every scope sees the same one.</summary>
    public Guid? CompanyId
    {
        get => _session.CompanyId;
        set => _session.CompanyId = value;
    }
}
