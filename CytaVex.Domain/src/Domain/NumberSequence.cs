using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Domain;

/// <summary>
/// Numbering counter of a company for one key (REC, PV, DEV...) and one year. Numbers read
/// KEY-YEAR-0001.
/// </summary>
[Table("NumberSequences")]
public class NumberSequence : CompanyEntityBase<Guid>
{
    [Required, MaxLength(32)]
    public string Key { get; set; }

    [Column("Year")]
    public int YearStamp { get; set; }

    public long LastValue { get; set; }

    /// <summary>
    /// The document a counter is tied to; the company-wide counter of a key has none.
    /// </summary>
    public Guid? DocumentId { get; set; }

    public static NumberSequence GetNextYearlyNumber(string key, int year) => new()
    {
        Id = Guid.NewGuid(),
        Key = key,
        YearStamp = year,
    };

    /// <summary>
    /// Takes the next value and returns it formatted, e.g. REC-2026-0007.
    /// </summary>
    public string IncrementAndGet()
    {
        LastValue++;
        return $"{Key}-{YearStamp}-{LastValue:D4}";
    }
}
