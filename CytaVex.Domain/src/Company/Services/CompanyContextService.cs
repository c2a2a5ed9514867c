using System;
using CytaVex.Authorization;

namespace CytaVex.Company.Services;

/// <summary>
/// The company the user works in. Selecting one sets the session's company, which scopes every
/// query of company data, and tells the listeners.
/// </summary>
public class CompanyContextService : ICompanyContextService
{
    private readonly IAppSession _session;

    public CompanyContextService(IAppSession session)
    {
        _session = session;
    }

    public Guid? CurrentCompanyId => _session.CompanyId;

    public event EventHandler<Guid?>? CompanyChanged;

    public event EventHandler<Guid?>? CompaniesDetailsChanged;

    public Guid? GetCurrentCompanyId() => _session.CompanyId;

    /// <summary>Re-selecting the current company raises no change.</summary>
    public void SetCurrentCompanyId(Guid? companyId)
    {
        if (_session.CompanyId == companyId)
        {
            return;
        }
        _session.CompanyId = companyId;
        CompanyChanged?.Invoke(this, companyId);
    }

    public void NotifyCompaniesDetailsChanged() => CompaniesDetailsChanged?.Invoke(this, _session.CompanyId);
}
