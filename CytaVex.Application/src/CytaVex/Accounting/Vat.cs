using CytaVex.Domain;
using CytaVex.Enums;

using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

/// <summary>A VAT line: the net amount at one rate and the tax it carries.</summary>
public class VatLineDto
{
    /// <summary>
    /// A whole percentage, e.g. 19 for 19 %.
    /// </summary>
    public int Rate { get; set; }
    public decimal NetAmount { get; set; }
    public decimal VatAmount { get; set; }
}

/// <summary>A month's VAT position — TVA collected on sales against TVA deductible on purchases. A negative payable means the month is a credit (crédit de TVA).</summary>
public class VatDeclarationDto
{
    public int Year { get; set; }
    public int Month { get; set; }

    /// <summary>TVA collected on sales.</summary>
    public decimal Collected { get; set; }

    /// <summary>TVA deductible on purchases.</summary>
    public decimal Deductible { get; set; }

    /// <summary>
    /// Worked example: 190 collected less 250 deductible gives a payable of -60, which is a credit.
    /// </summary>
    public decimal Payable => Collected - Deductible;

    /// <summary>
    /// Exactly zero is neither payable nor a credit here.
    /// </summary>
    public bool IsCredit => Payable < 0;
}

/// <summary>One VAT rate's row on the declaration — the taxable amount and the tax levied at that rate.</summary>
public class G50LineDto
{
    /// <summary>
    /// A whole percentage, the same form as the rate VatOn takes.
    /// </summary>
    public int Rate { get; set; }
    public decimal TurnoverExclTax { get; set; }
    public decimal Tax { get; set; }
}

/// <summary>One month's G50 declaration: the company header, the collected tax by rate, the deductible tax and what remains payable.</summary>
public class G50DeclarationDto
{
    public int Year { get; set; }
    public int Month { get; set; }

    /// <summary>The declared period as <c>MM/yyyy</c>.</summary>
    public string Period => $"{Month:D2}/{Year}";

    // The header the form prints: the company's name, identifiers and address.
    public string? CompanyName { get; set; }
    public string? Nif { get; set; }
    public string? Nis { get; set; }
    public string? ArticleImposition { get; set; }
    public string? RegistreCommerce { get; set; }
    public string? Address { get; set; }

    /// <summary>
    /// Per-rate detail; its taxes need not add up to TotalCollected, and the gap shows in
    /// UnallocatedCollected.
    /// </summary>
    public List<G50LineDto> Collected { get; set; } = new();
    public decimal TotalCollected { get; set; }

    /// <summary>Collected tax that no per-rate row carries — it is in the total,
    /// but not among the form's lines.</summary>
    public decimal UnallocatedCollected => TotalCollected - Collected.Sum(line => line.Tax);
    /// <summary>
    /// A gap under one centime counts as rounding noise and is not flagged.
    /// </summary>
    public bool HasUnallocatedCollected => Math.Abs(UnallocatedCollected) >= 0.01m;

    public decimal Deductible { get; set; }

    /// <summary>The credit carried in from an earlier month.</summary>
    public decimal PreviousCredit { get; set; }
    /// <summary>
    /// Worked example: 500 collected, 300 deductible and 250 carried over gives -50, a credit to
    /// carry forward.
    /// </summary>
    public decimal Payable => TotalCollected - Deductible - PreviousCredit;

    public bool IsCredit => Payable < 0;

    /// <summary>The identifiers the header lacks. Empty when the header is complete.</summary>
    public List<string> MissingIdentifiers { get; set; } = new();
    /// <summary>
    /// Readiness depends only on the header identifiers, never on the amounts.
    /// </summary>
    public bool IsReadyToFile => MissingIdentifiers.Count == 0;
}

/// <summary>
/// VatOn rounds half away from zero to the centime, e.g. 10,25 at 10 % gives 1,025, which rounds to
/// 1,03.
/// </summary>
public interface IVatAppService
{
    /// <summary>Books a sale: <paramref name="netAmount"/> on the revenue account at <paramref name="ratePercent"/>, plus its tax, dated <paramref name="date"/>.</summary>
    Task PostSaleAsync(DateTime date, decimal netAmount, int ratePercent, Guid revenueAccountId, Guid receivableAccountId,
        string description = "", string reference = "");

    /// <summary>Books a purchase: <paramref name="netAmount"/> on the expense account at <paramref name="ratePercent"/>, plus its tax, dated <paramref name="date"/>.</summary>
    Task PostPurchaseAsync(DateTime date, decimal netAmount, int ratePercent, Guid expenseAccountId, Guid payableAccountId,
        string description = "", string reference = "");

    /// <summary>Entries the voucher about to be saved would duplicate.</summary>
    Task<List<VatOverlapDto>> FindOverlapsAsync(DateTime date, decimal netAmount, int ratePercent, bool isSale, string reference = null);

    /// <summary>The VAT position for one month — TVA collected against TVA deductible.</summary>
    Task<VatDeclarationDto> GetDeclarationAsync(int year, int month);

    /// <summary>One calendar year's monthly positions, January through December.</summary>
    Task<List<VatDeclarationDto>> GetYearAsync(int year);

    /// <summary>One month's G50 declaration — the collected and deductible totals over their per-rate detail.</summary>
    Task<G50DeclarationDto> GetG50Async(int year, int month);

    /// <summary>The tax <paramref name="netAmount"/> carries at <paramref name="ratePercent"/>, rounded to the centime.</summary>
    public static decimal VatOn(decimal netAmount, int ratePercent)
        => Math.Round(netAmount * ratePercent / 100m, 2, MidpointRounding.AwayFromZero);
}
