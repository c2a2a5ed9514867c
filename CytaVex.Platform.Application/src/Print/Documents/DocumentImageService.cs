using System.Text.RegularExpressions;
using CytaVex.Domain;
using CytaVex.Files;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Print.Documents;

public class DocumentImageService : IDocumentImageService
{
    /// <summary>
    /// Names become template references such as images.logo_main, so they must start with a
    /// lowercase letter and hold only lowercase letters, digits and underscores.
    /// </summary>
    private static readonly Regex Identifier = new("^[a-z][a-z0-9_]*$", RegexOptions.Compiled);
    private static readonly HashSet<string> ImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "png", "jpg", "jpeg", "webp", "svg"
    };

    private readonly IRepository<PrintImage, Guid> _images;
    private readonly IRepository<PrintTemplate, Guid> _templates;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IFilesService _files;
    private readonly ICurrentCompany _currentCompany;

    public DocumentImageService(
        IRepository<PrintImage, Guid> images,
        IRepository<PrintTemplate, Guid> templates,
        IUnitOfWork unitOfWork,
        IFilesService files,
        ICurrentCompany currentCompany)
    {
        _images = images;
        _templates = templates;
        _unitOfWork = unitOfWork;
        _files = files;
        _currentCompany = currentCompany;
    }

    /// <summary>
    /// Names only, because the editor needs just these to insert a token. Reading every file here would mean pulling
    /// the whole library through the database for a dropdown.
    /// </summary>
    public async Task<IReadOnlyList<string>> NamesAsync()
        => await _images.GetAll().AsNoTracking().OrderBy(image => image.Name).Select(image => image.Name).ToListAsync();

    /// <summary>
    /// Every image together with its file and bytes, which only the management screen should ask for — resolving the
    /// file here would otherwise run for every print preview and export.
    /// </summary>
    public async Task<IReadOnlyList<DocumentImageRow>> GetAllAsync()
    {
        var rows = await _images.GetAll().AsNoTracking().OrderBy(image => image.Name).ToListAsync();
        var result = new List<DocumentImageRow>(rows.Count);
        foreach (var row in rows)
        {
            var file = await _files.GetFile(row.FileId);
            result.Add(new DocumentImageRow(row.Id, row.Name, file?.FileName ?? string.Empty, row.LastUpdateTime, file?.Content));
        }
        return result;
    }

    public async Task<DocumentImageRow> SaveAsync(string name, string fileName, byte[] content)
    {
        // Trimmed and lowercased before the check, so " Logo_1 " is stored as "logo_1". A null
        // name becomes empty and fails the pattern.
        var key = (name ?? string.Empty).Trim().ToLowerInvariant();
        if (!Identifier.IsMatch(key))
        {
            throw new AppException("DocumentImageNameInvalid");
        }

        // Rejects both null and zero-length content.
        if (content is not { Length: > 0 })
        {
            throw new AppException("DocumentImageEmpty");
        }

        // SVG scales to the print area without a fight over which raster density to pick.
        var extension = Path.GetExtension(fileName).TrimStart('.');
        // The extension is compared without its dot and ignoring case, so "Logo.PNG" passes.
        if (!ImageExtensions.Contains(extension))
        {
            throw new AppException("DocumentImageNotAnImage");
        }

        // The upload comes before the lookup, so a failed upload throws while the existing row
        // still points at its old file.
        var uploaded = await _files.UploadFile(fileName, content) ?? throw new AppException("DocumentImageUploadFailed");

        // Tracked query, because the row found here is changed and saved below. Stored names are
        // already lowercase, so an exact comparison is enough.
        var existing = await _images.GetAll().FirstOrDefaultAsync(image => image.Name == key);
        if (existing == null)
        {
            existing = new PrintImage
            {
                Id = Guid.NewGuid(),
                CompanyId = _currentCompany.CompanyId ?? Guid.Empty,
                Name = key,
                FileId = uploaded.Id,
                LastUpdateTime = DateTime.Now
            };

            await _images.InsertAsync(existing);
        }
        else
        {
            // Captured before it is overwritten, because the old file is deleted further down.
            var superseded = existing.FileId;
            existing.FileId = uploaded.Id;
            existing.LastUpdateTime = DateTime.Now;

            await _images.UpdateAsync(existing);

            // Uploading always mints a new file record, so the one being replaced would otherwise sit on disk forever.
            if (superseded != Guid.Empty && superseded != uploaded.Id)
            {
                await _files.DeleteFile(superseded);
            }
        }

        await _unitOfWork.SaveChangesAsync();

        // Built from the arguments rather than reloaded, so the file name is the one the caller
        // passed in.
        return new DocumentImageRow(existing.Id, existing.Name, fileName, existing.LastUpdateTime, content);
    }

    /// <summary>
    /// Refused while any template still points at the image, and the message has to name them: a broken logo is
    /// caught at export, but then the whole document fails, which is worse than never letting it happen.
    /// </summary>
    public async Task<IReadOnlyList<string>> DeleteAsync(Guid id)
    {
        // An unknown id returns the same empty list as a successful delete.
        var image = await _images.GetAll().FirstOrDefaultAsync(row => row.Id == id);
        if (image == null)
        {
            return Array.Empty<string>();
        }

        var reference = DocumentImageReference(image.Name);
        // The bodies are fetched, then matched in memory with the .NET regex.
        var bodies = await _templates.GetAll().AsNoTracking().Select(template => new { template.DocumentKey, template.Body }).ToListAsync();
        // A null body counts as empty. Keys are de-duplicated and sorted ordinally, so the refusal
        // lists each document once and in a stable order.
        var dependents = bodies.Where(template => reference.IsMatch(template.Body ?? string.Empty))
            .Select(template => template.DocumentKey)
            .Distinct()
            .OrderBy(key => key, StringComparer.Ordinal)
            .ToList();

        // A non-empty list means the delete was refused and nothing was removed.
        if (dependents.Count > 0)
        {
            return dependents;
        }

        var fileId = image.FileId;

        // The row is removed and saved before the file. If the file delete then fails, an
        // unreferenced file is left behind rather than an image row whose file is gone.
        await _images.DeleteAsync(image);
        await _unitOfWork.SaveChangesAsync();

        if (fileId != Guid.Empty)
        {
            await _files.DeleteFile(fileId);
        }

        return Array.Empty<string>();
    }

    /// <summary>
    /// Word boundaries match what Fluid does with the same string, so a template using the library can never be
    /// mistaken for one that does not. Whatever it then prints is down to Fluid alone.
    /// </summary>
    internal static Regex DocumentImageReference(string name)
    {
        var key = Regex.Escape(name);

        // For the name "logo" this matches images.logo, images[ 'logo' ] and images["logo"], but not
        // myimages.logo or images.logo2. The lookbehind and lookahead stop a match inside a longer
        // identifier.
        return new Regex($@"(?<![A-Za-z0-9_])images(?:\.{key}(?![A-Za-z0-9_])|\[\s*(?:'{key}'|""{key}"")\s*\])", RegexOptions.Compiled);
    }

    /// <summary>
    /// One data URI per image, for a preview that cannot reach the server while printing. Built at use rather than
    /// stored, for the reason given on <see cref="DocumentImageData.ReferenceRow"/>.
    /// </summary>
    public async Task<Dictionary<string, object>> DataUrisAsync()
    {
        var images = await _images.GetAll().AsNoTracking().ToListAsync();
        // Keys ignore case, so a lookup with different casing still finds the entry.
        var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        foreach (var image in images)
        {
            var dataUri = DocumentImageData.DataUri(await _files.GetFile(image.FileId));
            // Images whose file yields no data URI are left out rather than mapped to null.
            if (dataUri != null)
            {
                result[image.Name] = dataUri;
            }
        }

        return result;
    }

}
