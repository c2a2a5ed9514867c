/*
 * Holds a company id that callers can both read and set, nullable.
 */
using System;

namespace CytaVex.Domain;

public interface ICurrentCompany
{
    Guid? CompanyId { get; set; }
}
