/*
 * A domain entity for a company, which gets its audit fields from its base class. It holds
 * identity and tax numbers, document mentions, stamp-duty settings, an accounting lock and
 * currency display settings. A new instance starts from the default supported country and currency
 * format, an empty JSON object for contact data, and empty user and role lists, so none of these
 * is null on a freshly built company.
 */
using System;
using System.Collections.Generic;
using CytaVex.Authorization.Roles;
using CytaVex.Domain;

namespace CytaVex.Company;

/// <summary>
/// A company (société) the program keeps books for; users work inside one company at a time.
/// </summary>
public class Company : FullAuditedEntity<Guid>
{
    public Guid? ProfilePictureId { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string City { get; set; }
    public string Nif { get; set; }
    public string Nis { get; set; }
    public string RegistreCommerce { get; set; }
    public string ArticleImposition { get; set; }
    public string BankAccount { get; set; }
    public string FormalNoticeMentions { get; set; }
    public string OffPlanMention { get; set; }
    public bool VatOnCollection { get; set; }
    public bool CollectsStampDuty { get; set; }
    public decimal StampDutyRate { get; set; }
    public decimal StampDutyMinimum { get; set; }
    public decimal StampDutyMaximum { get; set; }
    /// <summary>
    /// These defaults are read from SupportedCountry.Default and CurrencyFormat.Default each time
    /// an instance is created.
    /// </summary>
    public string CountryCode { get; set; } = SupportedCountry.Default.Code;
    public string CurrencySymbol { get; set; } = CurrencyFormat.Default.Symbol;
    public bool CurrencySymbolFirst { get; set; } = CurrencyFormat.Default.SymbolFirst;
    public int CurrencyDecimals { get; set; } = CurrencyFormat.Default.Decimals;
    public DateTime? AccountingLockedUntil { get; set; }
    public string ContactDataJson { get; set; } = "{}";
    public string SharedFileStoragePath { get; set; }

    public List<CompanyUser> CompanyUsers { get; set; } = [];
    public List<Role> Roles { get; set; } = [];
}
