/*
 * Lists, creates, edits, deletes and renders a company's own document templates, each stored as a
 * row holding both a serialized block list and a compiled template body. Subjects come from the
 * subject catalog and are labelled from the language's word table. A new row starts from a fixed
 * block layout, which is serialized and compiled together. Edits load a tracked row through Row,
 * change it and commit through the unit of work, while list and definition reads run untracked.
 * Opening needs both the stored body and a definition built from the row's subject, and the
 * renderer's result is passed on to the output.
 */
using CytaVex.Domain;
using CytaVex.Enums;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Print.Documents;

/// <summary>One of a company's own documents, trimmed for the list.</summary>
public sealed record CompanyDocumentRow(string Key, string Name, string SubjectKey, DateTime ChangedOn);

/// <summary>A document subject, named for the screen.</summary>
public sealed record DocumentSubjectRow(string Key, string Name);

/// <summary>The screen behind company documents: templates made from scratch.</summary>
public class CompanyDocumentService : ICompanyDocumentService
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IDocumentSubjects _subjects;
    private readonly IDocumentTemplates _words;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;
    private readonly ICurrentCompany _currentCompany;
    private readonly IRepository<CompanyDocument, Guid> _rows;

    public CompanyDocumentService(IRepository<CompanyDocument, Guid> rows, IUnitOfWork unitOfWork, IDocumentSubjects subjects,
        IDocumentTemplates words, IDocumentRenderer renderer, IDocumentOutput output, ICurrentCompany currentCompany)
    {
        _rows = rows;
        _unitOfWork = unitOfWork;
        _subjects = subjects;
        _words = words;
        _renderer = renderer;
        _output = output;
        _currentCompany = currentCompany;
    }

    /// <summary>The subjects the editor may offer, named in the given language.</summary>
    public IReadOnlyList<DocumentSubjectRow> Subjects(Language language)
    {
        // A subject with no label in this language is shown under its key, and rows are sorted by
        // the shown name using current-culture ordering.
        var words = _words.Labels(language);
        return [.. _subjects.All
            .Select(subject => new DocumentSubjectRow(subject.Key,
                words.TryGetValue(subject.NameKey, out var name) ? name : subject.Key))
            .OrderBy(row => row.Name, StringComparer.CurrentCulture)];
    }

    public async Task<IReadOnlyList<CompanyDocumentRow>> GetAllAsync()
        => await _rows.GetAll().AsNoTracking().OrderBy(row => row.Name)
            .Select(row => new CompanyDocumentRow(row.Key, row.Name, row.SubjectKey, row.LastUpdateTime))
            .ToListAsync();

    /// <summary>The module a subject belongs to, or nothing.</summary>
    public string ModuleOf(string subjectKey) => _subjects.Find(subjectKey)?.Module ?? string.Empty;

    /// <summary>
    /// This matches the list query except that only rows whose subject key is exactly equal are
    /// kept.
    /// </summary>
    public async Task<IReadOnlyList<CompanyDocumentRow>> ForSubjectAsync(string subjectKey)
        => await _rows.GetAll().AsNoTracking()
            .Where(row => row.SubjectKey == subjectKey).OrderBy(row => row.Name).Select(row => new CompanyDocumentRow(row.Key, row.Name, row.SubjectKey, row.LastUpdateTime))
            .ToListAsync();

    public async Task<string> CreateAsync(string name, string subjectKey)
    {
        // Null, empty and whitespace-only names are rejected before the subject is looked up.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new AppException("CompanyDocumentNameRequired");
        }
        // An unknown subject throws before any key is made or any row is inserted.
        var subject = _subjects.Find(subjectKey) ?? throw new AppException("CompanyDocumentSubjectUnknown");
        // The "N" format writes the Guid as 32 hex digits with no hyphens, so keys look like
        // "own-" plus 32 hex characters; this key is separate from the row's Id Guid.
        var key = $"own-{Guid.NewGuid():N}";
        var blocks = Starter(subject, name.Trim());
        // Blocks and Body are both produced from the same starter list, so a new row begins with
        // the two in agreement.
        await _rows.InsertAsync(new CompanyDocument
        {
            Id = Guid.NewGuid(),
            CompanyId = _currentCompany.CompanyId ?? Guid.Empty,
            Key = key,
            Name = name.Trim(),
            SubjectKey = subject.Key,
            Blocks = DocumentBlockCompiler.Serialize(blocks),
            Body = DocumentBlockCompiler.Compile(blocks),
            LastUpdateTime = DateTime.Now
        });
        // Nothing is stored until this commit.
        await _unitOfWork.SaveChangesAsync();
        return key;
    }

    /// <summary>Saves the chosen page, on its own.</summary>
    public async Task SavePageAsync(string key, string page)
    {
        // An unknown key returns quietly without throwing, and only Page and the change time are
        // touched, so Body and Blocks stay as they were.
        var row = await Row(key);
        if (row is null) { return; }
        row.Page = page;
        row.LastUpdateTime = DateTime.Now;
        await _rows.UpdateAsync(row);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task SaveAsync(string key, string body, string blocks)
    {
        // Body and blocks are stored exactly as given and are not recompiled here, so the caller
        // must keep the two in step.
        var row = await Row(key);
        if (row is null) { return; }
        row.Body = body;
        row.Blocks = blocks;
        row.LastUpdateTime = DateTime.Now;
        await _rows.UpdateAsync(row);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task DeleteAsync(string key)
    {
        // An unknown key is a no-op, just as in the save methods.
        var row = await Row(key);
        if (row is null) { return; }
        await _rows.DeleteAsync(row);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>The saved document itself, to be edited.</summary>
    public Task<CompanyDocument?> FindAsync(string key) => Row(key);

    /// <summary>The saved document, as the printing carries it.</summary>
    public async Task<DocumentDefinition?> DefinitionAsync(string key)
    {
        var row = await _rows.GetAll().AsNoTracking().FirstOrDefaultAsync(candidate => candidate.Key == key);
        if (row is null) { return null; }
        var subject = _subjects.Find(row.SubjectKey);
        // A row whose subject is no longer in the catalog gives null, the same result as a missing
        // row.
        if (subject is null) { return null; }
        // The row's own page is used when it parses, otherwise the subject's default page; Module
        // is copied from the subject onto the definition.
        return DocumentDefinition.For(subject.ModelType, key, PageGeometry.Parse(row.Page) ?? subject.Page, []) with { Module = subject.Module };
    }

    /// <summary>Renders the document for a model and opens it.</summary>
    public async Task OpenAsync(string key, object model, Language language, string fileName)
    {
        // The tracked row supplies Body and the definition is loaded separately, and a miss on
        // either throws the same error.
        var row = await Row(key) ?? throw new AppException("CompanyDocumentGone");
        var definition = await DefinitionAsync(key) ?? throw new AppException("CompanyDocumentGone");
        var output = _output;
        var result = await _renderer.RenderAsync(definition, row.Body, model, language, fileName);
        await output.OpenAsync(result);
    }

    /// <summary>The saved document, tracked, so changes to it can be saved.</summary>
    private Task<CompanyDocument?> Row(string key)
        => _rows.GetAll().FirstOrDefaultAsync(row => row.Key == key);

    /// <summary>What a new document starts from: its title, the record it was made for, and somewhere to sign.</summary>
    private static IReadOnlyList<DocumentBlock> Starter(DocumentSubject subject, string name)
    {
        // The highlighted field depends on the subject key: "lease" gives tenant_name, "client"
        // gives full_name, and any other subject gives name.
        var nameField = subject.Key switch
        {
            "lease" => "tenant_name",
            "client" => "full_name",
            _ => "name"
        };
        // Doubled braces in the interpolated string become literal braces, so for "client" the
        // third block's text is "**{{ full_name }}**"; the signature block has one empty caption,
        // so one signature place.
        return
        [
            new HeadingBlock(name, BlockAlign.Center),
            new ParagraphBlock("{{ issued_on }}", BlockAlign.Right, Muted: true),
            new ParagraphBlock($"**{{{{ {nameField} }}}}**"),
            new ParagraphBlock(string.Empty),
            new SignatureBlock([string.Empty])
        ];
    }
}
