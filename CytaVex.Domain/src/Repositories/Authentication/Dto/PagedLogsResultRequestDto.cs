using System;
using CytaVex.Domain;

namespace CytaVex.Repositories.Authentication.Dto;

/// <summary>
/// A page of the audit journal, filtered by keyword, dates, kind (Type) and record.
/// </summary>
public class PagedLogsResultRequestDto : PagedInputDto
{
    public string Keyword { get; set; }
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    /// <summary>entity, action, created, updated, deleted or read; anything else keeps all.</summary>
    public string Type { get; set; }
    public string EntityName { get; set; }
    public string EntityId { get; set; }
}
