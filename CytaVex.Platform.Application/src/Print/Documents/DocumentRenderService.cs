/*
 * Renders a print document to HTML in two Fluid passes. The first pass renders the document body
 * with the company data, the labels, the embedded images and the list of unresolved required
 * fields. Its output is then placed, without re-encoding, into the shared layout template. The
 * key-based overload takes a stored body from the repository, then falls back to the built-in
 * template for that key, and hands off to the definition-based overload. Parsed templates are
 * cached statically by their source text, while the template options are rebuilt on every call
 * from the model's type graph.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using Fluid;
using Fluid.Values;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Formatting;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Print.Documents;

public class DocumentRenderService(IDocumentCatalog catalog, IDocumentTemplates templates,
    IRepository<PrintTemplate, Guid> rows, IRepository<Company.Company, Guid> companies,
    IFilesService files, IDocumentImageService images,
    ICurrentCompany currentCompany) : IDocumentRenderer {
    private static readonly FluidParser Parser = new();
    private static readonly HtmlEncoder Encoder =
        HtmlEncoder.Create(UnicodeRanges.All);
    /// <summary>
    /// Keyed by the full template source, so an edited stored body is parsed once and cached as a
    /// separate entry beside the old one.
    /// </summary>
    private static readonly ConcurrentDictionary<string, IFluidTemplate> Parsed = new();

    public async Task<DocumentResult> RenderAsync(string key, object model,
        Language language, string fileName) {
        var definition = catalog.Find(key)
            ?? throw new AppException($"No document is declared under the key '{key}'.");
        // A stored row overrides the built-in body, and only the first row the query returns is
        // used.
        var body = await rows.GetAll().AsNoTracking()
                .Where(row => row.DocumentKey == key)
                .Select(row => row.Body).FirstOrDefaultAsync()
            ?? templates.Body(key)
            ?? throw new AppException($"The document '{key}' has no template.");
        return await RenderAsync(definition, body, model, language, fileName);
    }

    /// <summary>
    /// Renders one definition with an explicit body, without looking the body up in the
    /// store.
    /// </summary>
    public async Task<DocumentResult> RenderAsync(DocumentDefinition definition, string body,
        object model, Language language, string fileName) {
        var key = definition.Key;
        var company = await LoadCompanyAsync();
        var embedded = await images.DataUrisAsync();
        var options = OptionsFor(model);
        var labels = Labels(language);
        // Computed by reflection against the model and the company, independent of what the body
        // template actually prints.
        var missing = Missing(definition, model, company);
        var inner = Render(body, model, options, context => {
            context.SetValue("company", company);
            context.SetValue("t", labels);
            context.SetValue("images", embedded);
            context.SetValue("missing_mentions", missing);
        });
        // The layout pass reuses the same options, so the model's members stay readable inside the
        // layout too.
        var html = Render(templates.Layout, model, options, context => {
            context.SetValue("company", company);
            context.SetValue("t", labels);
            context.SetValue("images", embedded);
            context.SetValue("page_css", definition.Page.Css);
            context.SetValue("typeface",
                definition.Typeface == Typeface.Serif ? "serif" : "sans");
            context.SetValue("letterhead", definition.Letterhead);
            // For example, the key "invoice" gives "doc_invoice".
            context.SetValue("title_key", "doc_" + key);
            context.SetValue("printed_on", DateTime.Now.ShortDate());
            // Every language other than French maps to "en".
            context.SetValue("language", language == Language.French ? "fr" : "en");
            // The string is marked as not to be encoded, so the HTML produced by the first pass is
            // not escaped a second time by Encoder.
            context.SetValue("body", new StringValue(inner, encode: false));
        });
        return new DocumentResult(key, html, Sanitize(fileName), missing);
    }

    private static string Render(string template, object model, TemplateOptions options,
        Action<TemplateContext> fill) {
        // If parsing fails, GetOrAdd stores nothing and the exception propagates, so a broken
        // template is parsed again on each call.
        var parsed = Parsed.GetOrAdd(template, source =>
            Parser.TryParse(source, out var result, out var error)
                ? result
                : throw new AppException($"Document template: {error}"));
        var context = new TemplateContext(model, options, true);
        fill(context);
        return parsed.Render(context, Encoder);
    }

    private TemplateOptions OptionsFor(object model) {
        // Includes resolve through templates.ByName, and snake-case naming exposes a property such
        // as ClientName to templates as client_name.
        var options = new TemplateOptions {
            FileProvider = new DocumentTemplateFileProvider(templates.ByName),
            MemberAccessStrategy = { MemberNameStrategy = MemberNameStrategies.SnakeCase },
        };
        // DocumentCompany is registered explicitly, whatever assembly the model comes from.
        options.MemberAccessStrategy.Register<DocumentCompany>();
        RegisterGraph(options, model.GetType(), model.GetType().Assembly, []);
        return options;
    }

    /// <summary>
    /// Registers <paramref name="type"/> and everything reachable from it that lives in the
    /// same assembly as the model.
    /// </summary>
    private static void RegisterGraph(TemplateOptions options, Type type, Assembly home,
        HashSet<Type> seen) {
        // Types from other assemblies, such as string or List<T> itself, are not registered, and
        // the seen set stops cycles between model types.
        if (type.Assembly != home || !seen.Add(type)) return;
        options.MemberAccessStrategy.Register(type);
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
            var property_type = property.PropertyType;
            // Generic arguments are visited first, so a List<LineItem> property still registers
            // LineItem even though List<> lies outside the home assembly.
            foreach (var element in property_type.IsGenericType
                ? property_type.GetGenericArguments() : []) {
                RegisterGraph(options, element, home, seen);
            }
            RegisterGraph(options, property_type, home, seen);
        }
    }

    /// <summary>
    /// Keys compare case-insensitively, so two label keys that differ only by case make
    /// ToDictionary throw.
    /// </summary>
    private Dictionary<string, object?> Labels(Language language) =>
        templates.Labels(language).ToDictionary(entry => entry.Key, entry => (object?)entry.Value,
            StringComparer.OrdinalIgnoreCase);

    private async Task<DocumentCompany> LoadCompanyAsync() {
        // With no current company, or no row for it, the templates get an empty DocumentCompany
        // rather than null.
        if (currentCompany.CompanyId is not { } companyId) return new DocumentCompany();
        var company = await companies.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Id == companyId);
        if (company is null) return new DocumentCompany();
        return new DocumentCompany {
            Name = company.Name,
            Address = company.Address,
            City = company.City,
            Nif = company.Nif,
            Nis = company.Nis,
            Rc = company.RegistreCommerce,
            ArticleImposition = company.ArticleImposition,
            BankAccount = company.BankAccount,
            LogoDataUri = await LogoAsync(company.ProfilePictureId),
        };
    }

    private async Task<string?> LogoAsync(Guid? pictureId) {
        // A null or empty identifier means there is no logo, and the template sees null.
        if (pictureId is not { } identifier || identifier == Guid.Empty) return null;
        return DocumentImageData.DataUri(await files.GetFile(identifier));
    }

    /// <summary>
    /// A template's mandatory fields are paths; a path that resolves to nothing is reported
    /// back with the render.
    /// </summary>
    private static IReadOnlyList<string> Missing(DocumentDefinition definition, object model,
        DocumentCompany company) =>
        definition.RequiredFields.Where(path => string.IsNullOrWhiteSpace(Resolve(path, model, company))).ToList();

    private static string? Resolve(string path, object model, DocumentCompany company) {
        // A path such as "company.nif" starts from the company and reads Nif. A path such as
        // "client.name" starts from the model and reads Client, then Name.
        var segments = path.Split('.', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length == 0) return null;
        object? target = segments[0].Equals("company", StringComparison.OrdinalIgnoreCase)
            ? company : model;
        // A company path skips its first segment. The walk stops as soon as a member resolves to
        // null.
        for (var index = target == company ? 1 : 0; index < segments.Length && target is not null;
            index++) {
            target = Member(target, segments[index]);
        }
        // Value types always produce text, so 0 or false count as present.
        return target?.ToString();
    }

    private static object? Member(object target, string name) {
        // Underscores are dropped and case is ignored, so "article_imposition" matches
        // ArticleImposition. An unknown name yields null.
        var wanted = name.Replace("_", string.Empty);
        return target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(candidate =>
                candidate.Name.Equals(wanted, StringComparison.OrdinalIgnoreCase))?.GetValue(target);
    }

    private static string Sanitize(string fileName) {
        if (string.IsNullOrWhiteSpace(fileName)) return "document";
        var builder = new StringBuilder(fileName.Length);
        // Any letter or digit is kept, including non-ASCII ones. For example, "Invoice #12.pdf"
        // becomes "Invoice -12-pdf" here and "Invoice--12-pdf" after spaces are replaced.
        foreach (var character in fileName.Trim()) {
            builder.Append(char.IsLetterOrDigit(character) || character is ' ' or '-' or '_'
                ? character : '-');
        }
        return builder.ToString().Replace(' ', '-');
    }
}
