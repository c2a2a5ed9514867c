/*
 * Every read first runs EnsureSystemTemplatesAsync, so any built-in key the company lacks is
 * inserted and saved before the query runs. SaveAsync creates custom templates with an empty key
 * and never changes the key of an existing row. A built-in template therefore keeps its key
 * through edits, and its position in the list follows SystemEmailTemplates.All.
 */
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Crm;

/// <summary>
/// The company's e-mail templates. The built-in ones (<see cref="SystemEmailTemplates"/>) are
/// written for the company the first time its templates are read, then edited like any other;
/// deleting one brings its default text back on the next read.
/// </summary>
public class EmailTemplateAppService : AppServiceBase, IEmailTemplateAppService
{
    private readonly IRepository<EmailTemplate, Guid> _templates;
    private readonly IUnitOfWork _unitOfWork;

    public EmailTemplateAppService(IRepository<EmailTemplate, Guid> templates, IUnitOfWork unitOfWork,
        ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _templates = templates;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<EmailTemplateDto>> GetAllAsync()
    {
        await EnsureSystemTemplatesAsync();
        var rows = await _templates.GetAll().AsNoTracking().ToListAsync();
        // Built-in templates first, in their delivered order, then the company's own by name.
        var order = SystemEmailTemplates.All.Select(t => t.Key).ToList();
        // Custom templates have an empty key, so IndexOf returns -1 and they sort at int.MaxValue
        // after all built-ins. Among themselves they sort by name, ignoring case in the current
        // culture, so "alpha" comes before "Beta".
        return rows
            .OrderBy(t => order.IndexOf(t.Key) is var i && i >= 0 ? i : int.MaxValue)
            .ThenBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(Map)
            .ToList();
    }

    public async Task<EmailTemplateDto?> GetByKeyAsync(string key)
    {
        // A blank key returns null before any seeding and never matches the empty keys of custom
        // templates.
        if (string.IsNullOrWhiteSpace(key)) return null;
        await EnsureSystemTemplatesAsync();
        var row = await _templates.GetAll().AsNoTracking().FirstOrDefaultAsync(t => t.Key == key);
        return row is null ? null : Map(row);
    }

    public async Task<EmailTemplateDto> SaveAsync(EmailTemplateDto input)
    {
        if (string.IsNullOrWhiteSpace(input.Name)) throw new AppException("EmailTemplateNeedsName");
        if (string.IsNullOrWhiteSpace(input.Subject)) throw new AppException("EmailTemplateNeedsSubject");

        // An empty or unknown Id creates a new custom template.
        var row = input.Id == Guid.Empty ? null : await _templates.GetAll().FirstOrDefaultAsync(t => t.Id == input.Id);
        if (row is null)
        {
            row = new EmailTemplate { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId, Key = string.Empty };
            await _templates.InsertAsync(row);
        }
        // Name and subject are trimmed, while the body is stored as given, with null turned into
        // an empty string.
        row.Name = input.Name.Trim();
        row.Subject = input.Subject.Trim();
        row.Body = input.Body ?? string.Empty;
        await _unitOfWork.SaveChangesAsync();
        return Map(row);
    }

    public async Task DeleteAsync(Guid id)
    {
        // No key check is made, so built-in templates can be deleted too.
        await _templates.DeleteAsync(id);
        await _unitOfWork.SaveChangesAsync();
    }

    private async Task EnsureSystemTemplatesAsync()
    {
        // Without a current company nothing is seeded, since the rows would carry no company.
        if (CurrentCompany.CompanyId == null) return;
        // Only non-empty keys are read, which skips custom templates.
        var keys = await _templates.GetAll().AsNoTracking().Where(t => t.Key != "").Select(t => t.Key).ToListAsync();
        var missing = SystemEmailTemplates.All.Where(t => !keys.Contains(t.Key)).ToList();
        // Nothing is inserted or saved when every built-in key is already present.
        if (missing.Count == 0) return;
        // Each built-in is a tuple; its label becomes the template name.
        foreach (var (key, label, subject, body) in missing)
        {
            await _templates.InsertAsync(new EmailTemplate
            {
                Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId,
                Key = key, Name = label, Subject = subject, Body = body,
            });
        }
        // All missing templates are saved together in one call.
        await _unitOfWork.SaveChangesAsync();
    }

    private static EmailTemplateDto Map(EmailTemplate template) => new()
    {
        Id = template.Id,
        RowVersion = template.RowVersion,
        Key = template.Key,
        Name = template.Name,
        Subject = template.Subject,
        Body = template.Body,
    };
}
