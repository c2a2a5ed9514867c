using System.Text.Json.Serialization;
using CytaVex.Finance;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Configuration.Dto;

/// <summary>
/// Only [Reactive] properties raise change notifications, so changes to Id are not announced.
/// </summary>
public class BankAccountDto : ReactiveObject, Domain.IEntityDto<Guid>
{
    /// <summary>
    /// Left out of JSON both ways, so after a round trip Id is Guid.Empty.
    /// </summary>
    [JsonIgnore]
    public Guid Id { get; set; }
    [Reactive]
    public string? BankName { get; set; }
    [Reactive]
    public string? BankAddress { get; set; }
    [Reactive]
    public string? AccountName { get; set; }
    [Reactive]
    public string? AccountNumber { get; set; }
}

public class CompanySettingDto : ReactiveObject
{
    [Reactive]
    public string? Name { get; set; }
    [Reactive]
    public Guid? ProfilePictureId { get; set; }
    [Reactive]
    public string? Address { get; set; }
    [Reactive]
    public string? City { get; set; }
    [Reactive]
    public string? SharedFileStoragePath { get; set; }

    // Listes de contacts éditables, chacune avec son index par défaut.
    [Reactive]
    public List<string> PhoneNumbers { get; set; } = [];
    /// <summary>
    /// Nothing keeps this index within PhoneNumbers, so check it against Count before use,
    /// including an empty list.
    /// </summary>
    [Reactive]
    public int DefaultPhoneNumberIndex { get; set; }
    [Reactive]
    public List<string> Emails { get; set; } = [];
    [Reactive]
    public int DefaultEmailIndex { get; set; }

    // Fiscaux : les identifiants de l'en-tête et l'option de soumission à la TVA.
    [Reactive]
    public string? Nif { get; set; }
    [Reactive]
    public string? Nis { get; set; }
    [Reactive]
    public string? RegistreCommerce { get; set; }
    [Reactive]
    public string? ArticleImposition { get; set; }
    [Reactive]
    public bool VatOnCollection { get; set; }

    // Droit de timbre proportionnel : taux, minimum et maximum, désactivé par défaut.
    [Reactive]
    public bool CollectsStampDuty { get; set; }
    /// <summary>
    /// These defaults apply even while CollectsStampDuty is false, so turning it on starts from 1,
    /// 5 and 2500.
    /// </summary>
    [Reactive]
    public decimal StampDutyRate { get; set; } = 1M;
    [Reactive]
    public decimal StampDutyMinimum { get; set; } = 5M;
    [Reactive]
    public decimal StampDutyMaximum { get; set; } = 2500M;

    // Format de la devise : symbole, position du symbole et nombre de décimales.
    [Reactive]
    public string? CurrencySymbol { get; set; }
    [Reactive]
    public bool CurrencySymbolFirst { get; set; }
    [Reactive]
    public int CurrencyDecimals { get; set; }

    // Liste explicite avec index par défaut, toujours initialisée à une liste vide.
    [Reactive]
    public List<BankAccount> BankAccounts { get; set; } = [];
    [Reactive]
    public int DefaultBankAccountIndex { get; set; }

    public CompanySettingDto()
    {
        // Seeded from CurrencyFormat.Default; stored values replace them when deserialized.
        CurrencySymbol = Company.CurrencyFormat.Default.Symbol;
        CurrencySymbolFirst = Company.CurrencyFormat.Default.SymbolFirst;
        CurrencyDecimals = Company.CurrencyFormat.Default.Decimals;
    }
}
