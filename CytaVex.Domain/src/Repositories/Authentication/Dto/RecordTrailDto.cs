using System;

namespace CytaVex.Repositories.Authentication.Dto;

/// <summary>
/// Who created a record and who last changed it, from the audit journal.
/// </summary>
public class RecordTrailDto
{
    public DateTime? CreatedAt { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public string ModifiedBy { get; set; }
    /// <summary>How many journal entries the record has.</summary>
    public int Entries { get; set; }
}
