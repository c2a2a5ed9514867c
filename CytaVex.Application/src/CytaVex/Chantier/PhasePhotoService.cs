/*
 * Manages dated progress photos for construction phases: listing them with their stored file
 * details, adding one, editing its date and caption, and removing it. Adding stores the bytes
 * through the files service first, then inserts a photo row that points to the new file. Add and
 * update both save through the unit of work and then re-read the phase's list to build the
 * returned DTO. Dates are cut to the day and may not be after today, and blank captions are stored
 * as null.
 */
using CytaVex;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Files;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>
/// Photos de suivi du chantier par phase : un champ date obligatoire, et une legende optionnelle.
/// Les fichiers passent par le stockage partage (Module.Chantier + IFilesService).
/// </summary>
public class PhasePhotoService : AppServiceBase, IPhasePhotoService
{
    public const int MaxOnDocument = 3;

    private readonly IRepository<PhaseProgressPhoto, System.Guid> _photos;
    private readonly IRepository<ConstructionPhase, System.Guid> _phases;
    private readonly IRepository<Files.File, System.Guid> _files;
    private readonly IFilesService _filesService;
    private readonly IUnitOfWork _unitOfWork;

    public PhasePhotoService(
        IRepository<PhaseProgressPhoto, System.Guid> photos,
        IRepository<ConstructionPhase, System.Guid> phases,
        IRepository<Files.File, System.Guid> files,
        IFilesService filesService,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _photos = photos;
        _phases = phases;
        _files = files;
        _filesService = filesService;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Les photos d'une phase, les plus recentes d'abord par la date de prise. <paramref name="withContent"/>
    /// ramene aussi les octets ; sans, on ne lit que la reference.
    /// </summary>
    public async Task<List<PhasePhotoDto>> GetForPhaseAsync(System.Guid phaseId, bool withContent = false)
    {
        // Read-only query, newest day first; it gives the photo rows and their file ids for the
        // second query.
        var photos = await _photos.GetAll()
            .AsNoTracking()
            .Where(p => p.PhaseId == phaseId)
            .OrderByDescending(p => p.TakenOn)
            .ToListAsync();

        // With no photos, this returns early and skips the file query.
        if (photos.Count == 0) return new List<PhasePhotoDto>();

        // All file rows are fetched in one query instead of one per photo; when withContent is
        // false the projection leaves Content null, so the bytes are not returned.
        var fileIds = photos.Select(r => r.FileId).ToList();
        var files = await _files.GetAll()
            .AsNoTracking()
            .Where(f => fileIds.Contains(f.Id))
            .Select(f => new { f.Id, f.FileName, f.Name, f.ContentType, Content = withContent ? f.Content : null })
            .ToListAsync();

        return photos.Select(row =>
        {
            // A photo whose file row is not found is still listed, with empty FileName and
            // ContentType and null Content; FileName falls back to Name when it is null.
            var file = files.FirstOrDefault(f => f.Id == row.FileId);
            return new PhasePhotoDto
            {
                Id = row.Id,
                PhaseId = row.PhaseId,
                FileId = row.FileId,
                TakenOn = row.TakenOn,
                Caption = row.Caption,
                FileName = file?.FileName ?? file?.Name ?? string.Empty,
                ContentType = file?.ContentType ?? string.Empty,
                Content = file?.Content
            };
        }).ToList();
    }

    /// <summary>
    /// <paramref name="fileName"/> choisit l'extension stockee (".jpg" a defaut).
    /// </summary>
    public async Task<PhasePhotoDto> AddAsync(System.Guid phaseId, string fileName, byte[] content, System.DateTime takenOn, string? caption = null)
    {
        // Null or zero-length content is rejected before anything is stored.
        if (content == null || content.Length == 0) throw new AppException("PhasePhotoEmpty");
        // Only the date parts are compared: a time late today passes, while any time tomorrow
        // fails.
        if (takenOn.Date > System.DateTime.Today) throw new AppException("PhasePhotoInTheFuture");

        // The phase is checked before the file is archived, so an unknown phase leaves no file
        // behind.
        var phase = await _phases.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == phaseId)
            ?? throw new AppException("PhaseNotFound");

        // The fresh Guid in "N" form (32 hex digits, no hyphens) gives each upload its own key.
        // The display name is the trimmed caption, else fileName. The extension comes from
        // fileName as given: "a.PNG" keeps ".PNG", while "a" has none and gets ".jpg".
        var file = await _filesService.ArchiveGeneratedAsync(
            $"phase-photo:{phaseId}:{System.Guid.NewGuid():N}",
            Module.Chantier,
            phaseId,
            nameof(PhaseProgressPhoto),
            string.IsNullOrWhiteSpace(caption) ? fileName : caption.Trim(),
            content,
            System.IO.Path.GetExtension(fileName) is { Length: > 0 } ext ? ext : ".jpg");

        var photo = new PhaseProgressPhoto
        {
            Id = System.Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            PhaseId = phase.Id,
            FileId = file.Id,
            TakenOn = takenOn.Date,
            Caption = string.IsNullOrWhiteSpace(caption) ? null : caption.Trim()
        };
        await _photos.InsertAsync(photo);
        await _unitOfWork.SaveChangesAsync();

        // Re-reading fills FileName and ContentType from the file row. Content is not loaded here,
        // and First throws if the new row is not found.
        return (await GetForPhaseAsync(phaseId)).First(p => p.Id == photo.Id);
    }

    /// <summary>Modifie la date et la legende d'une photo. Le fichier reste tel quel.</summary>
    public async Task<PhasePhotoDto> UpdateAsync(System.Guid id, System.DateTime takenOn, string? caption)
    {
        if (takenOn.Date > System.DateTime.Today) throw new AppException("PhasePhotoInTheFuture");

        // This read is tracked, unlike the reads in GetForPhaseAsync, because the entity is
        // changed and saved below.
        var photo = await _photos.GetAll().FirstOrDefaultAsync(p => p.Id == id)
            ?? throw new AppException("PhasePhotoNotFound");

        photo.TakenOn = takenOn.Date;
        photo.Caption = string.IsNullOrWhiteSpace(caption) ? null : caption.Trim();
        await _photos.UpdateAsync(photo);
        await _unitOfWork.SaveChangesAsync();

        return (await GetForPhaseAsync(photo.PhaseId)).First(p => p.Id == id);
    }

    /// <summary>
    /// Retire la photo. Le fichier reste dans le stockage : on enleve le lien, on ne
    /// jette pas le document.
    /// </summary>
    public async Task DeleteAsync(System.Guid id)
    {
        var photo = await _photos.GetAll().FirstOrDefaultAsync(p => p.Id == id);
        // An unknown id is a no-op, so deleting the same photo twice does not fail.
        if (photo == null) return;

        await _photos.DeleteAsync(photo);
        await _unitOfWork.SaveChangesAsync();
    }
}
