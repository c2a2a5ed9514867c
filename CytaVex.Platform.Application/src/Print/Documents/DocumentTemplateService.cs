using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Fluid;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Company;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Print.Documents;

/// <summary>Serves the gateway both list documents: the ones the application ships, and the ones each company wrote for itself.</summary>
public class DocumentTemplateService(
    IRepository<PrintTemplate, Guid> rows,
    IUnitOfWork unitOfWork,
    IDocumentCatalog catalog,
    IDocumentTemplates templates,
    IDocumentRenderer renderer,
    IDocumentImageService images,
    IDocumentPdf browser,
    ICompanyDocumentService own,
    ICurrentCompany currentCompany) : IDocumentTemplateService
{
    /// <summary>
    /// Shipped documents come first and the company's own after, each group sorted by module then
    /// name in the current culture, so the two groups never interleave. ToDictionaryAsync throws if
    /// two rows share a DocumentKey.
    /// </summary>
    public async Task<IReadOnlyList<DocumentTemplateRow>> GetAllAsync(Language language)
    {
        var customised = await rows.GetAll().AsNoTracking().ToDictionaryAsync(row => row.DocumentKey, row => row.LastUpdateTime);
        var words = templates.Labels(language);

        var shipped = catalog.All.Select(document =>
        {
            // Label keys are the document keys as written, e.g. "phase-budget" is looked up as
            // "doc_phase-budget", as the layout's title does. When there is no label, the key itself is shown.
            var name = words.TryGetValue($"doc_{document.Key}", out var label) ? label : document.Key;
            // Any stored row marks the document as changed, even one created only to hold a page
            // choice.
            var changed = customised.ContainsKey(document.Key);
            return new DocumentTemplateRow(document.Key, name, changed, customised.TryGetValue(document.Key, out var on) ? on : null) { Module = ModuleName(words, document.Module) };
        }).OrderBy(row => row.Module, StringComparer.CurrentCulture).ThenBy(row => row.Name, StringComparer.CurrentCulture);

        var written = (await own.GetAllAsync()).Select(document => new DocumentTemplateRow(
            document.Key,
            document.Name,
            true,
            document.ChangedOn,
            IsOwn: true) { Module = ModuleName(words, own.ModuleOf(document.SubjectKey)) })
            .OrderBy(row => row.Module, StringComparer.CurrentCulture).ThenBy(row => row.Name, StringComparer.CurrentCulture);

        return shipped.Concat(written).ToList();
    }

    public async Task<DocumentTemplateEditor> GetAsync(string documentKey, Language language)
    {
        var resolved = await ResolveAsync(documentKey);
        var words = templates.Labels(language);
        var module = ModuleName(words, resolved.Definition.Module);

        if (resolved.IsOwn)
        {
            var document = await own.FindAsync(documentKey);
            // An own document that cannot be found still opens, named by its key and with an empty
            // body.
            var tags = Tags(resolved.Definition, document?.Name ?? documentKey, language);
            return new DocumentTemplateEditor(documentKey, document?.Body ?? string.Empty, true, tags, Names(tags, words), resolved.Definition.RequiredFields,
                await ImageNamesAsync(), Laid(document?.Blocks, document?.Body), resolved.Definition.Page.Key, Module: module, resolved.Definition.Letterhead);
        }

        // For a shipped document the row's body wins over the shipped body, and "customised" means
        // only that a row exists.
        var row = await RowAsync(documentKey);
        var ownTags = Tags(resolved.Definition, DocumentName(words, documentKey), language);
        return new DocumentTemplateEditor(
            documentKey,
            row?.Body ?? templates.Body(documentKey) ?? string.Empty,
            row is not null,
            ownTags,
            Names(ownTags, words),
            resolved.Definition.RequiredFields,
            await ImageNamesAsync(),
            Laid(row?.Blocks, row?.Body ?? templates.Body(documentKey)),
            resolved.Definition.Page.Key,
            Module: module,
            resolved.Definition.Letterhead);
    }

    /// <summary>The tags the editor may drop in, each with a subject a preview can fill: every tag of the type taken, then those it is written with.</summary>
    private IReadOnlyList<DocumentTagGroup> Tags(DocumentDefinition definition, string documentName, Language language)
        => DocumentTagCatalog.For(definition.ModelType, documentName, templates.Tags(language));

    /// <summary>The labels a highlighted tag and the chips stand for: built-ins and every subject a document takes.</summary>
    private static IReadOnlyDictionary<string, string> Names(IReadOnlyList<DocumentTagGroup> tags, IReadOnlyDictionary<string, string> words)
    {
        // Tag expressions are added first, so TryAdd keeps a tag's name over a word label written
        // the same way.
        var names = new Dictionary<string, string>(DocumentTagCatalog.NamesByExpression(tags), StringComparer.Ordinal);

        foreach (var (key, value) in words)
        {
            // Each word is registered under both syntaxes, e.g. key "rent" as "t.rent" and
            // "t['rent']".
            names.TryAdd($"t.{key}", value);
            names.TryAdd($"t['{key}']", value);
        }

        return names;
    }

    /// <summary>The display name of a document, kept in that document's language file. The key stands on its own if a file lacks one, which still says what the document is.</summary>
    private static string DocumentName(IReadOnlyDictionary<string, string> words, string documentKey)
        => words.TryGetValue($"doc_{documentKey}", out var label) ? label : documentKey;

    /// <summary>THE module a document belongs to, kept in that document's language file, so the templates list draws the same grouping the document library does.</summary>
    private static string ModuleName(IReadOnlyDictionary<string, string> words, string module)
        => string.IsNullOrEmpty(module) ? string.Empty
                                        : words.TryGetValue($"module_{module}", out var label) ? label : module;

    /// <summary>How the document reads for editing: as blocks when it is in the blocks model, as the text it is when not.</summary>
    private static IReadOnlyList<DocumentBlock> Laid(string? blocks, string? body)
        => DocumentBlockCompiler.Deserialize(blocks) ?? DocumentBlockReader.Read(body);

    /// <summary>What the document compiles to before anything was saved over it: the shipped symbols, blocked, laid, and compiled again.</summary>
    private string Unchanged(string documentKey) => DocumentBlockCompiler.Compile(DocumentBlockReader.Read(templates.Body(documentKey)));

    /// <summary>
    /// The serialized blocks are stored beside the compiled body so the editor reopens the document
    /// as blocks rather than reading them back out of the text.
    /// </summary>
    public Task<IReadOnlyList<TemplateProblem>> SaveBlocksAsync(string documentKey, IReadOnlyList<DocumentBlock> blocks)
        => WriteAsync(documentKey, DocumentBlockCompiler.Compile(blocks), DocumentBlockCompiler.Serialize(blocks));

    /// <summary>
    /// Nothing is written unless validation finds no problem; the problems are returned instead.
    /// </summary>
    private async Task<IReadOnlyList<TemplateProblem>> WriteAsync(string documentKey, string body, string blocks)
    {
        var resolved = await ResolveAsync(documentKey);
        var definition = resolved.Definition;
        var problems = DocumentTemplateValidator.Check(definition, body, templates, await ImageNamesAsync());
        if (problems.Count > 0) { return problems; }

        if (resolved.IsOwn)
        {
            await own.SaveAsync(documentKey, body, blocks);
            return [];
        }

        var row = await RowAsync(documentKey);
        // The body is compared with the shipped body after a round trip through the block reader
        // and compiler, since that is the form a block save produces. Once a row exists, saving
        // shipped content again keeps the row, and only ResetAsync removes it.
        if (row is null)
        {
            // Saving a document unchanged is not a customisation, so it creates no row.
            if (body == Unchanged(documentKey)) { return []; }

            await rows.InsertAsync(new PrintTemplate { Id = Guid.NewGuid(), CompanyId = currentCompany.CompanyId ?? Guid.Empty, DocumentKey = documentKey, Body = body, Blocks = blocks, LastUpdateTime = DateTime.Now });
        }
        else
        {
            row.Body = body;
            row.Blocks = blocks;
            row.LastUpdateTime = DateTime.Now;
            await rows.UpdateAsync(row);
        }

        await unitOfWork.SaveChangesAsync();
        return [];
    }

    public async Task SetPageAsync(string documentKey, string? page)
    {
        // A key found in the company's own store is handled there first and never gets a
        // PrintTemplate row.
        if (await own.FindAsync(documentKey) is not null)
        {
            await own.SavePageAsync(documentKey, page);
            return;
        }

        var row = await RowAsync(documentKey);
        if (row is null)
        {
            // Only a difference from the shipped page is worth a row; the same page draws the same as none.
            if (page is null || page == catalog.Find(documentKey)?.Page.Key) { return; }

            // A page-only row carries the shipped body and no blocks.
            await rows.InsertAsync(new PrintTemplate { Id = Guid.NewGuid(), CompanyId = currentCompany.CompanyId ?? Guid.Empty, DocumentKey = documentKey, Body = templates.Body(documentKey) ?? string.Empty, Page = page, LastUpdateTime = DateTime.Now });
        }
        else
        {
            // A null page is kept on an existing row. ResolveAsync then falls back to the shipped
            // page whenever PageGeometry.Parse gives null.
            row.Page = page;
            row.LastUpdateTime = DateTime.Now;
            await rows.UpdateAsync(row);
        }

        await unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Own documents are never reset here. Deleting the row restores the shipped body, blocks and
    /// page together, since all of them live on it.
    /// </summary>
    public async Task ResetAsync(string documentKey)
    {
        if (await own.FindAsync(documentKey) is not null) { return; }

        var row = await RowAsync(documentKey);
        if (row is null) { return; }

        await rows.DeleteAsync(row);
        await unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Renders the unsaved body against sample data for the model type. The body is not validated
    /// first.
    /// </summary>
    public async Task<string> PreviewAsync(string documentKey, string body, Language language)
    {
        var definition = (await ResolveAsync(documentKey)).Definition;
        return (await renderer.RenderAsync(definition, body, DocumentSample.Of(definition.ModelType), language, $"apercu-{documentKey}")).Html;
    }

    public async Task<string?> PreviewImageAsync(string documentKey, string body, Language language)
    {
        if (!browser.IsAvailable) { return null; }

        var definition = (await ResolveAsync(documentKey)).Definition;
        var html = await PreviewAsync(documentKey, body, language);
        // A fresh Guid in the file name keeps two previews of the same document from writing over
        // each other.
        var stem = Path.Combine(Path.GetTempPath(), $"apercu-{documentKey}-{Guid.NewGuid():N}");
        await File.WriteAllTextAsync($"{stem}.html", html, new UTF8Encoding(false));

        // The pixel size comes from the resolved definition, so it follows the page the company
        // chose.
        return await browser.ImageFromHtmlFileAsync($"{stem}.html", $"{stem}.png", definition.Page.PixelWidth, definition.Page.PixelHeight);
    }

    /// <summary>The image files a company holds, whose names a template may print.</summary>
    private Task<IReadOnlyList<string>> ImageNamesAsync() => images.NamesAsync();

    /// <summary>The definition of the document a key names: a shipped one, merged with the page the company chose for it, or one the company wrote for itself.</summary>
    private async Task<ResolvedDocument> ResolveAsync(string documentKey)
    {
        // A shipped key takes precedence over an own document with the same key, and an unknown
        // key throws.
        var shipped = catalog.Find(documentKey);
        if (shipped is not null)
        {
            var row = await RowAsync(documentKey);
            // The with expression copies the definition, so the catalog entry keeps its own page.
            return new ResolvedDocument(shipped with { Page = PageGeometry.Parse(row?.Page) ?? shipped.Page });
        }

        var written = await own.DefinitionAsync(documentKey);
        return written is null
            ? throw new AppException($"No document is declared under the key '{documentKey}'.")
            : new ResolvedDocument(written, IsOwn: true);
    }

    /// <summary>
    /// This query is tracked, unlike the one in GetAllAsync, so the row WriteAsync and SetPageAsync
    /// change is the tracked entity.
    /// </summary>
    private Task<PrintTemplate?> RowAsync(string documentKey) => rows.GetAll().FirstOrDefaultAsync(row => row.DocumentKey == documentKey);
}

/// <summary>One thing a template gets wrong, found before anything is written.</summary>
public sealed record TemplateProblem(string Kind, string Detail);

/// <summary>
/// Reads a template over a catalogue and its language sets, without rendering, so the gateway refuses
/// a template it cannot serve instead of saving it. The catalogue may be the declared one, or the one
/// a company assembled for itself.
/// </summary>
public static class DocumentTemplateValidator
{
    private static readonly FluidParser Parser = new();

    /// <summary>A word a template prints, in either syntax: <c>{{ t.key }}</c> may be written as <c>{{ t['key'] }}</c>, and a dot reads the liquid way.</summary>
    private static readonly Regex Word = new(@"(?<![A-Za-z0-9_])t(?:\.([a-z_][a-z0-9_]*)|\[\s*'([^']+)'\s*\])", RegexOptions.Compiled);

    /// <summary>The small images a template prints, in either syntax, the bracket one with either quote (group 2 in both).</summary>
    private static readonly Regex Image = new(@"(?<![A-Za-z0-9_])images(?:\.([a-z_][a-z0-9_]*)|\[\s*(?:'(?<name>[^']+)'|""(?<name>[^""]+)"")\s*\])", RegexOptions.Compiled);

    /// <summary>A partial a template includes, in <c>{% include 'name' %}</c>.</summary>
    private static readonly Regex Include = new(@"\{%-?\s*include\s+'([^']+)'", RegexOptions.Compiled);

    /// <param name="images">The image files the gateway will host under this document, so the word for each of them is valid.</param>
    public static IReadOnlyList<TemplateProblem> Check(DocumentDefinition definition, string body, IDocumentTemplates templates, IReadOnlyCollection<string> images)
    {
        List<TemplateProblem> problems = [];

        // A body that does not parse gets only the syntax problem, and none of the other checks
        // run.
        if (!Parser.TryParse(body, out var template, out var error))
        {
            problems.Add(new TemplateProblem("syntax", error));
            return problems;
        }

        // The words a template may use are the same in both languages, so either set names them.
        var known = templates.Labels(Language.Fr).Keys.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Every match in the raw text counts, including text outside tags, and each occurrence is
        // reported on its own, so a word used three times gives three problems.
        foreach (Match match in Word.Matches(body))
        {
            // Group 1 holds the dot form and group 2 the bracket form, e.g. "t.rent_due" gives
            // "rent_due" and "t['rent due']" gives "rent due".
            var key = match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
            if (!known.Contains(key))
            {
                problems.Add(new TemplateProblem("unknown_word", key));
            }
        }

        // A small image names the file the company stored, and a file that is not there prints as nothing.
        var available = images.ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (Match match in Image.Matches(body))
        {
            var name = match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
            // Names are compared with file names ignoring case.
            if (!available.Contains(name))
            {
                problems.Add(new TemplateProblem("unknown_image", name));
            }
        }

        // An include names a partial, and one that is not there leaves the template half filled with nothing said.
        foreach (Match match in Include.Matches(body))
        {
            // Only single-quoted include names are matched. A partial exists only if an embedded
            // template carries that name.
            var name = match.Groups[1].Value;
            if (templates.Body(name) is null)
            {
                problems.Add(new TemplateProblem("missing_include", name));
            }
        }

        // A field the document says is mandatory, if the body does not name it, the gateway cannot verify.
        foreach (var field in definition.RequiredFields)
        {
            // A dotted field is one of the subject's own properties, checked by the model rather than here.
            if (!field.Contains('.') && !body.Contains(field, StringComparison.Ordinal))
            {
                problems.Add(new TemplateProblem("missing_required", field));
            }
        }

        // An empty list means the body may be saved.
        return problems;
    }
}
