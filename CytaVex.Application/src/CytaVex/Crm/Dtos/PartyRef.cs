/*
 * Identifies a party by pairing its type with its Guid, with shortcuts for clients and suppliers.
 */
using System;

namespace CytaVex.Crm.Dtos
{
    public readonly record struct PartyRef(PartyType Type, Guid Id)
    {
        public static PartyRef Client(Guid id) => new(PartyType.Client, id);
        public static PartyRef Supplier(Guid id) => new(PartyType.Supplier, id);
    }
}
