/*
 * Client party types. Individual equals Person (0), so a stored 0 cannot tell them apart.
 */
namespace CytaVex.Clients;

public enum ClientPartyType
{
    Person = 0,
    LegalEntity = 1,
    Individual = Person,
}
