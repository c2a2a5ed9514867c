/*
 * Renders print documents through the document render service against a database fixture, feeding
 * a rent call subject into either a compiled block template or raw template text. The tests check
 * that subject values are escaped and placed inside the company layout, that the document language
 * sets the page language and that the title becomes a file name. They also check that required
 * mentions left empty are reported as missing.
 */
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Infrastructure;
using CytaVex.Print;
using CytaVex.Print.Documents;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Domain.Tests.Database;

/// <summary>The subject a rent call is printed for.</summary>
public sealed record RentCall(string TenantName, string UnitName, string Amount, string DueOn);

public class DocumentRenderTests(PlatformDatabase database) : IClassFixture<PlatformDatabase>
{
    /// <summary>
    /// The definition marks tenant_name and company.nif as required mentions; the result lists
    /// those it could not fill.
    /// </summary>
    private static readonly DocumentDefinition RentCallDocument =
        DocumentDefinition.For<RentCall>("rent-call", PageGeometry.A4, ["tenant_name", "company.nif"]);

    private async Task<DocumentResult> RenderAsync(string body, RentCall subject)
    {
        using var scope = database.Services.CreateScope();
        var provider = scope.ServiceProvider;
        // Built by hand with a null catalog and with templates embedded in the application
        // module's assembly. The repositories, files, images and current company come from a fresh
        // scope of the database fixture.
        var renderer = new DocumentRenderService(
            catalog: null,
            new EmbeddedDocumentTemplates(typeof(PlatformApplicationModule).Assembly),
            provider.GetRequiredService<IRepository<PrintTemplate, Guid>>(),
            provider.GetRequiredService<IRepository<Company.Company, Guid>>(),
            provider.GetRequiredService<IFilesService>(),
            provider.GetRequiredService<IDocumentImageService>(),
            provider.GetRequiredService<ICurrentCompany>());
        return await renderer.RenderAsync(RentCallDocument, body, subject, Language.French, "Appel loyer mai/juin");
    }

    [Fact]
    public async Task A_block_template_renders_with_the_subject_values_inside_the_company_layout()
    {
        var body = DocumentBlockCompiler.Compile(
        [
            new HeadingBlock("Appel de loyer", BlockAlign.Center),
            new ParagraphBlock("Madame **{{ tenant_name }}** doit {{ amount }} pour {{ unit_name }} & annexes."),
            new FieldsBlock([new FieldRow("Échéance", "{{ due_on }}")]),
        ]);

        var result = await RenderAsync(body, new RentCall("Lina <Benali>", "Lot B-12", "45\u00A0000,00\u00A0DA", "05/06/2026"));

        Assert.Contains("<div class=\"kind center\">Appel de loyer</div>", result.Html);
        // The bold markdown becomes a strong element, and the angle brackets in the subject value
        // are written as HTML entities.
        Assert.Contains("Madame <strong>Lina &lt;Benali&gt;</strong> doit 45", result.Html);
        Assert.Contains("pour Lot B-12 &amp; annexes.", result.Html);
        Assert.Contains("<td class=\"v\">05/06/2026</td>", result.Html);
        Assert.Contains("<html lang=\"fr\">", result.Html);
        // The spaces and the slash in the title "Appel loyer mai/juin" each become a hyphen in the
        // file name.
        Assert.Equal("Appel-loyer-mai-juin", result.FileName);
    }

    [Fact]
    public async Task A_required_field_left_empty_is_reported_missing()
    {
        // The empty tenant name leaves tenant_name missing, and company.nif is reported missing
        // for this company as well, in the order the definition declares them.
        var result = await RenderAsync("<p>{{ tenant_name }}</p>", new RentCall("", "Lot B-12", "0", ""));

        Assert.Equal(["tenant_name", "company.nif"], result.MissingMentions);
        Assert.False(result.IsComplete);
    }
}
