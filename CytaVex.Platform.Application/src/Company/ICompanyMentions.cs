using CytaVex.Domain;
using CytaVex.Enums;

namespace CytaVex.Company;

/// <summary>
/// Les mentions de l'entreprise reprises dans les documents.
/// </summary>
public interface ICompanyMentions
{
    /// <summary>
    /// Mention texts printed on documents.
    /// </summary>
    string OffPlanMention { get; }
    string FormalNoticeMentions { get; }
}
