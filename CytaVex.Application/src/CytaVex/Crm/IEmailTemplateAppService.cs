using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Crm;

/// <summary>Reusable email templates with keyed placeholders, editable in Setup.</summary>
public interface IEmailTemplateAppService
{
    Task<List<EmailTemplateDto>> GetAllAsync();

    Task<EmailTemplateDto?> GetByKeyAsync(string key);

    Task<EmailTemplateDto> SaveAsync(EmailTemplateDto input);

    Task DeleteAsync(Guid id);
}
