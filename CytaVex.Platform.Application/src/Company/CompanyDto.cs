/*
 * Carries a company's editable settings, such as identity, tax and stamp duty, currency format,
 * accounting lock, contact JSON and roles, and registers Mapster mappings between it and the
 * Company entity in both directions.
 */
using CytaVex.Domain;
using CytaVex.Roles.Dto;
using CytaVex.Utilities;
using Mapster;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CytaVex.Company;

public class CompanyDto : EntityDto<Guid>
{
    public Guid? ProfilePictureId { get; set; }

    [Required]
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
    public decimal StampDutyRate { get; set; } = 1m;
    public decimal StampDutyMinimum { get; set; } = 5m;
    public decimal StampDutyMaximum { get; set; } = 2500m;
    /// <summary>
    /// CompanyService.CreateAsync rejects codes SupportedCountry.Find cannot match and stores them
    /// trimmed and upper-cased, and UpdateAsync refuses a change while any lock reason is reported.
    /// </summary>
    public string CountryCode { get; set; } = SupportedCountry.Default.Code;
    public string CurrencySymbol { get; set; } = CurrencyFormat.Default.Symbol;
    public bool CurrencySymbolFirst { get; set; } = CurrencyFormat.Default.SymbolFirst;
    public int CurrencyDecimals { get; set; } = CurrencyFormat.Default.Decimals;
    /// <summary>
    /// CompanyService keeps only the date part here.
    /// </summary>
    public DateTime? AccountingLockedUntil { get; set; }
    public bool IsDefault { get; set; }

    // Contact details stored as JSON, parsed on demand.
    public string ContactDataJson { get; set; } = "{}";
    /// <summary>
    /// The getter deserializes on every read and never assigns ContactDataJson, so edits to the
    /// returned object are not saved.
    /// </summary>
    public CompanyContactData ContactData => JsonHelper.SafeDeserialize<CompanyContactData>(ContactDataJson);

    public string SharedFileStoragePath { get; set; }

    public List<RoleDto> Roles { get; set; } = new();
}

// MapProfile pour les DTOs de la Société
public class CompanyMapProfile : IRegister
{
    /// <summary>
    /// Both mappings use Mapster's default member-name matching with no custom rules.
    /// </summary>
    public void Register(TypeAdapterConfig config)
    {
        // Company -> CompanyDto
        config.NewConfig<Company, CompanyDto>();

        // CompanyDto -> Company
        config.NewConfig<CompanyDto, Company>();
    }
}
