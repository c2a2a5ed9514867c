/*
 * Builds a dunning letter for one client and renders it as a French document named after today's
 * date. OpenAsync calls BuildAsync and then passes the result to the output. BuildAsync reads the
 * client and the current company without tracking. A missing client leaves the recipient empty and
 * the address null. Without a current company, or when its row is not found, the letter carries no
 * mentions.
 */
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Clients;

public class DunningLetterService : IDunningLetterService
{
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<CytaVex.Company.Company, Guid> _companies;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;
    private readonly ICurrentCompany _currentCompany;

    public DunningLetterService(IRepository<Client, Guid> clients, IRepository<CytaVex.Company.Company, Guid> companies,
        IDocumentRenderer renderer, IDocumentOutput output, ICurrentCompany currentCompany)
    {
        _clients = clients;
        _companies = companies;
        _renderer = renderer;
        _output = output;
        _currentCompany = currentCompany;
    }

    public async Task OpenAsync(Guid clientId, string subject, string body)
    {
        var document = await BuildAsync(clientId, subject, body);
        await _output.OpenAsync(document);
    }

    public async Task<DocumentResult> BuildAsync(Guid clientId, string subject, string body)
    {
        // An id that matches no row yields null, and the letter is still rendered rather than an
        // error being raised.
        var client = await _clients.GetAll().AsNoTracking().FirstOrDefaultAsync(row => row.Id == clientId);
        var company = _currentCompany.CompanyId is { } companyId
            ? await _companies.GetAll().AsNoTracking().FirstOrDefaultAsync(row => row.Id == companyId)
            : null;

        var letter = new DunningLetter
        {
            Subject = subject,
            Recipient = client is null ? string.Empty : $"{client.FirstName} {client.LastName}".Trim(),
            RecipientAddress = client?.Address,
            Date = FrenchTypography.ShortDate(DateTime.Now),
            Body = body,
            Mentions = company?.FormalNoticeMentions,
        };

        // The slashes of the short date become hyphens in the file name, so the date cannot be
        // read as path separators.
        return await _renderer.RenderAsync("dunning-letter", letter, Language.FR,
            $"relance-{FrenchTypography.ShortDate(DateTime.Now).Replace('/', '-')}");
    }
}
