using CytaVex.Domain;
using System;
using System.Linq;

namespace CytaVex.Company;

// Reads the current company's configurable mention texts.
public class CompanyMentionsService : ICompanyMentions
{
    private readonly IRepository<Company, Guid> _companies;
    private readonly ICurrentCompany _currentCompany;

    public CompanyMentionsService(IRepository<Company, Guid> companies, ICurrentCompany currentCompany)
    {
        _companies = companies;
        _currentCompany = currentCompany;
    }

    // Null when no company is current; queried on each call.
    private Company Current
    {
        get
        {
            if (_currentCompany.CompanyId is not Guid id) return null;
            // Reading both mentions runs this query twice.
            return _companies.GetAll().FirstOrDefault(company => company.Id == id);
        }
    }

    /// <summary>
    /// Null when no company is current or when the current id matches no row.
    /// </summary>
    public string OffPlanMention => Current?.OffPlanMention;

    public string FormalNoticeMentions => Current?.FormalNoticeMentions;
}
