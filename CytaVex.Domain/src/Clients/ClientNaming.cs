using System.Linq.Expressions;

namespace CytaVex.Clients;

/// <summary>
/// The name a client is shown under: a legal entity by its legal name, a person by first and
/// last name.
/// </summary>
public static class ClientNaming
{
    public static string DisplayName(ClientPartyType partyType, string? legalName, string? firstName, string? lastName)
    {
        if (partyType == ClientPartyType.LegalEntity && !string.IsNullOrWhiteSpace(legalName))
        {
            return legalName.Trim();
        }

        return string.Join(" ", new[] { firstName, lastName }.Where(part => !string.IsNullOrWhiteSpace(part))
            .Select(part => part!.Trim()));
    }

    /// <summary>
    /// The same name as a sort key the database can order by.
    /// </summary>
    public static readonly Expression<Func<Client, string?>> Ordering = client =>
        client.PartyType == ClientPartyType.LegalEntity && client.LegalName != null
            ? client.LegalName
            : client.FirstName + " " + client.LastName;
}
