using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Company;
using CytaVex.Company.Services;

namespace CytaVex.Apps.MVVM.ViewModels;

/// <summary>
/// The users of the current company, by id and display name, for lists that show who owns a
/// record.
/// </summary>
public static class CompanyPeople
{
    public sealed record Person(long UserId, string Name);

    /// <summary>
    /// Empty when no company is chosen.
    /// </summary>
    public static async Task<IReadOnlyList<Person>> ReadAsync()
    {
        var companyId = ApplicationServiceProvider.ResolveService<ICompanyContextService>().CurrentCompanyId;
        if (companyId is null) return [];

        var companyUsers = await ApplicationServiceProvider.CreatePerCallService<ICompanyService>()
            .GetCompanyUsersByCompanyId(companyId.Value);
        return companyUsers
            .Where(companyUser => companyUser.User is not null)
            .Select(companyUser => new Person(companyUser.UserId,
                string.Join(" ", new[] { companyUser.User.Name, companyUser.User.Surname }
                    .Where(part => !string.IsNullOrWhiteSpace(part)))
                is { Length: > 0 } fullName ? fullName : companyUser.User.UserName))
            .ToList();
    }

    /// <summary>
    /// A person no longer in the company shows as such rather than as a blank.
    /// </summary>
    public static string Display(string name) =>
        string.IsNullOrWhiteSpace(name) ? LanguageLocalizer.Instance["FormerUser"] : name;
}
