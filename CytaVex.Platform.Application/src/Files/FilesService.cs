using CytaVex.Collaboration;
using CytaVex.Domain;
using CytaVex.Files.Dtos;
using CytaVex.Enums;
using CytaVex.Helpers;
using CytaVex.Lists;
using CytaVex.Modularity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.Files;

public class FilesService : CrudAppServiceBase<File, FileDto, Guid>, IFilesService
{
    private readonly IFileOwnerNameResolver _ownerNameResolver;
    // Optional; without it a document kept in the shared store cannot be read.
    private readonly ISharedFileStorageService _sharedStorage;
    private readonly CytaVex.Domain.IAuditService _audit;
    private readonly IEntityVisibility _visibility;

    public FilesService(IRepository<File, Guid> repository, IUnitOfWork unitOfWork, ICurrentUser currentUser,
                        ICurrentCompany currentCompany, CytaVex.Domain.IAuditService audit, IEntityVisibility visibility,
                        IFileOwnerNameResolver? ownerNameResolver = null, ISharedFileStorageService? sharedStorage = null)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _ownerNameResolver = ownerNameResolver;
        _sharedStorage = sharedStorage;
        _audit = audit;
        _visibility = visibility;
    }

    public async Task<string> GetFileNameById(Guid id)
    {
        try
        {
            var entity = await Repository.GetAsync(id);
            return entity.FileName;
        }
        catch (Exception)
        {
            return null;
        }
    }
    public async Task<File> GetFile(Guid id)
    {
        try
        {
            return await Repository.GetAsync(id);
        }
        catch (Exception)
        {
            return null;
        }
    }
    public async Task<File> UploadFile(string fileName, byte[] content)
    {
        File file = new File();
        file.FileName = fileName;
        file.Content = content;
        var inserted = await Repository.InsertAsync(file);
        await CommitAsync();
        return inserted;
    }

    public async Task<bool> DeleteFile(Guid id)
    {
        try
        {
            await Repository.DeleteAsync(id);
            await CommitAsync();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    // Only the newest row of each document. Older versions are ordinary rows
    // (GetVersionsAsync shows them), but they should not multiply the document count.
    private IQueryable<File> Current() => Repository.GetAll().Where(f => f.ParentFileId == null);

    // Leaves out the documents of entities that are restricted to other users.
    private async Task<IQueryable<File>> VisibleToMeAsync()
    {
        var query = Current();
        if (!CurrentUser.UserId.HasValue) return query;

        var restricted = await _visibility.RestrictedToOthersAsync(CurrentUser.UserId.Value);
        if (restricted.Count == 0) return query;

        // The files of entities you may not look at. Only those that carry a
        // module.
        var ids = restricted.Select(subject => subject.Id).ToList();
        return query.Where(f => f.ModuleId == null || !ids.Contains(f.ModuleId.Value));
    }

    // Overriding an existing file does not erase the older content. The earlier
    // bytes are kept as another row; every row is a version of the same document.
    public async Task<File> UpdateAsync(File file)
    {
        await StoreLargeContentAsync(file);
        var existing = await Repository.GetAll().AsNoTracking().FirstOrDefaultAsync(f => f.Id == file.Id);
        var contentChanged = file.Content is { Length: > 0 } &&
            !SameContent(existing?.Content, file.Content);
        // A document that moved to another storage path is a new version: the
        // old location stays recoverable from its own copy of the row.
        var storageChanged = !string.IsNullOrWhiteSpace(file.StoragePath) &&
            file.StoragePath != existing?.StoragePath;
        if (existing != null && (contentChanged || storageChanged))
        {
            var previous = Math.Max(1, existing.Version);
            await Repository.InsertAsync(new File
            {
                Id = Guid.NewGuid(),
                ParentFileId = existing.Id,
                Version = previous,
                Name = existing.Name,
                FileName = existing.FileName,
                FileKey = existing.FileKey + ":v" + previous,
                ContentType = existing.ContentType,
                Url = existing.Url,
                Length = existing.Length,
                Content = existing.Content,
                StoragePath = existing.StoragePath,
                Module = existing.Module,
                ModuleId = existing.ModuleId,
                DocumentType = existing.DocumentType,
                ExpiryDate = existing.ExpiryDate,
                AiReadText = existing.AiReadText,
                AiReadSummary = existing.AiReadSummary,
                AiReadAt = existing.AiReadAt,
                AiReadModel = existing.AiReadModel,
                AiReadFailure = existing.AiReadFailure,
            });

            // The reading describes the content it was read from, which now sits
            // in the archived row; this row holds a replacement nothing has read.
            file.AiReadText = null;
            file.AiReadSummary = null;
            file.AiReadAt = null;
            file.AiReadModel = null;
            file.AiReadFailure = null;

            file.Version = previous + 1;
            if (file.Content is { Length: > 0 }) file.Length = file.Content.Length;
            // The previous version keeps its own Url; the document list shows
            // the newest row only.
            file.Url = string.Empty;
        }
        else if (existing != null)
        {
            file.Version = Math.Max(1, existing.Version);
        }

        await Repository.UpdateAsync(file);
        await CommitAsync();
        return file;
    }

    // A file above the inline limit goes to the shared storage, and its row keeps the path there
    // instead of the bytes (LargeFileStorage); the store refuses when no shared folder is ready.
    private async Task StoreLargeContentAsync(File file)
    {
        if (_sharedStorage is null || file.Content is not { } content || !LargeFileStorage.GoesToSharedStorage(content.Length)) return;
        file.StoragePath = await _sharedStorage.StoreAsync(file.FileKey ?? file.Id.ToString("N"), file.ContentType, content);
        file.Length = content.Length;
        file.Content = null;
    }

    private static bool SameContent(byte[]? left, byte[]? right)
        => left != null && right != null && left.AsSpan().SequenceEqual(right);

    public async Task<List<FileVersionDto>> GetVersionsAsync(Guid fileId)
    {
        var rows = await Repository.GetAll()
            .AsNoTracking()
            .Where(f => f.Id == fileId || f.ParentFileId == fileId)
            .Select(f => new
            {
                f.Id,
                f.ParentFileId,
                f.Version,
                f.FileName,
                f.ContentType,
                f.Length,
                f.CreationTime,
                f.LastModificationTime,
            })
            .ToListAsync();

        return rows
            .Select(f => new FileVersionDto
            {
                Id = f.Id,
                Version = Math.Max(1, f.Version),
                FileName = f.FileName,
                ContentType = f.ContentType,
                Length = f.Length,
                IsCurrent = f.ParentFileId == null,
                FiledAt = f.ParentFileId != null
                    ? f.CreationTime
                    : f.LastModificationTime ?? f.CreationTime,
            })
            .OrderByDescending(v => v.IsCurrent)
            .ThenByDescending(v => v.Version)
            .ToList();
    }

    public async Task<File> ArchiveGeneratedAsync(
        string fileKey,
        Enums.Module module,
        Guid? moduleId,
        string documentType,
        string name,
        byte[] content,
        string contentType)
    {
        var existing = await Current().FirstOrDefaultAsync(f => f.FileKey == fileKey);
        if (existing == null)
        {
            var file = new File
            {
                Id = Guid.NewGuid(),
                Name = name,
                FileName = name,
                FileKey = fileKey,
                ContentType = contentType,
                Url = string.Empty,
                Length = content.Length,
                Content = content,
                Module = module,
                ModuleId = moduleId,
                DocumentType = documentType,
                Version = 1,
            };
            return await CreateAsync(file);
        }

        if (SameContent(existing.Content, content)) return existing;

        existing.Content = content;
        existing.Length = content.Length;
        existing.Name = name;
        existing.FileName = name;
        return await UpdateAsync(existing);
    }
    public async Task<File> CreateAsync(File file)
    {
        await StoreLargeContentAsync(file);
        var inserted = await Repository.InsertAsync(file);
        await CommitAsync();
        return inserted;
    }

    public async Task<List<File>> GetAllFileByProject(Guid projectId)
    {
        var query = await VisibleToMeAsync();
        var files = await query.AsNoTracking()
            .Where(f => f.Module == Module.Projects && f.ModuleId == projectId)
            .OrderByDescending(f => f.CreationTime)
            .ToListAsync();
        return files;
    }
    public async Task<List<File>> GetAllSettingsFile()
    {
        // The documents of the settings module.
        var query = await VisibleToMeAsync();
        var files = await query.AsNoTracking()
            .Where(f => f.Module == Module.Settings)
            .ToListAsync();
        return files;
    }

    public async Task<List<File>> GetAllFileByModuleAndId(Enums.Module module, Guid id)
    {
        // Every document attached to one entity.
        var query = await VisibleToMeAsync();
        var files = await query.AsNoTracking()
            .Where(f => f.Module == module && f.ModuleId == id)
            .ToListAsync();
        return files;
    }

    public async Task<PagedDocumentsDto> GetPagedDocumentsAsync(PagedDocumentsRequestDto input)
    {
        // Every newest version of every document. Versions are kept as separate
        // rows, so the same file would otherwise be counted more than once and
        // drown the table and the filters in older revisions of itself.
        var query = (await VisibleToMeAsync()).AsNoTracking();

        if (!string.IsNullOrWhiteSpace(input.Search))
        {
            var search = input.Search.Trim();
            query = query.Where(f => (f.FileName ?? "").Contains(search)
                || (f.Name ?? "").Contains(search)
                || (f.DocumentType ?? "").Contains(search)
                || (f.AiReadSummary ?? "").Contains(search));
        }

        // The sidebar names a space by the key of the module that owns it. "General"
        // is the tray for documents owned by nothing, which has no stored module of
        // its own, so it is looked up against the keys the platform does name.
        if (!string.IsNullOrWhiteSpace(input.ModuleKey))
        {
            if (input.ModuleKey == "General")
            {
                var named = ModuleKeyMap.Select(pair => (Module?)pair.Module).ToList();
                query = query.Where(f => f.Module == null || !named.Contains(f.Module));
            }
            else
            {
                var wanted = ModuleKeyMap
                    .Where(pair => pair.Key == input.ModuleKey)
                    .Select(pair => (Module?)pair.Module)
                    .ToList();
                query = query.Where(f => wanted.Contains(f.Module));
            }
        }

        if (!string.IsNullOrWhiteSpace(input.DocumentType))
        {
            query = input.DocumentType == "None"
                ? query.Where(f => f.DocumentType == null || f.DocumentType == "" || f.DocumentType == "None")
                : query.Where(f => f.DocumentType == input.DocumentType);
        }

        query = Order.Apply(query, input);
        var totalCount = await query.CountAsync();

        var items = await query
            .Skip(input.SkipCount)
            .Take(input.MaxResultCount)
            .Select(f => new DocumentItemDto
            {
                Id = f.Id, Name = f.Name, FileName = f.FileName, ContentType = f.ContentType,
                DocumentType = f.DocumentType, Length = f.Length, Version = f.Version, Url = f.Url, Module = f.Module,
                ModuleId = f.ModuleId,
                CreationTime = f.CreationTime, ExpiryDate = f.ExpiryDate,
                IsLocalOnly = f.Content == null && f.StoragePath == null && f.Length > 0,
                AiReadSummary = f.AiReadSummary
            })
            .ToListAsync();

        await FillOwnerNamesAsync(items);

        // The tray's own figures and filter options must see every visible document,
        // not only the current page or filter, so they are read once over the
        // unfiltered, unpaged set and carried alongside the page.
        var source = (await VisibleToMeAsync()).AsNoTracking();
        var monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        var totals = await source
            .GroupBy(_ => 1)
            .Select(g => new
            {
                Count = g.Count(),
                Size = g.Sum(f => (long?)f.Length),
                Month = g.Count(f => f.CreationTime >= monthStart)
            })
            .FirstOrDefaultAsync();

        // Distinct (module, type) pairs against the same stored enum, so each maps
        // to its sidebar key and to the document type that owns it.
        var pairs = await source
            .Select(f => new { f.Module, f.DocumentType })
            .Distinct()
            .ToListAsync();

        var moduleKeys = pairs
            .Select(p => p.Module.HasValue
                ? ModuleKeyMap.FirstOrDefault(k => k.Module == p.Module.Value).Key ?? "General"
                : "General")
            .Distinct()
            .OrderBy(key => key)
            .ToList();

        var documentTypes = pairs
            .Select(p => string.IsNullOrWhiteSpace(p.DocumentType) ? "None" : p.DocumentType!)
            .Distinct()
            .OrderBy(type => type)
            .ToList();

        // Hidden, and only when something is hidden: most companies have no entities
        // restricted to one person.
        var hiddenCount = 0;
        if (CurrentUser.UserId is { } me &&
            (await _visibility.RestrictedToOthersAsync(me)).Count > 0)
        {
            hiddenCount = Math.Max(0, await Current().CountAsync() - (totals?.Count ?? 0));
        }

        return new PagedDocumentsDto
        {
            Items = items,
            TotalCount = totalCount,
            StoreCount = totals?.Count ?? 0,
            HiddenCount = hiddenCount,
            StoreSize = totals?.Size ?? 0,
            MonthCount = totals?.Month ?? 0,
            ModuleKeys = moduleKeys,
            DocumentTypes = documentTypes,
        };
    }

    private static readonly SortKeyMap<File> Order = SortKeyMap<File>
        .KeyedBy("Date", f => f.Id)
        .DescendingByDefault()
        .Add("Date", f => f.CreationTime)
        .Add("DocumentName", f => f.FileName)
        .Add("Module", f => f.Module)
        .Add("Type", f => f.DocumentType)
        .Add("Format", f => f.ContentType)
        .Add("FileSize", f => f.Length)
        .AddNullsLast("ExpiryDate", f => f.ExpiryDate)
        ;

    // Each module's key in the sidebar.
    private static readonly (Module Module, string Key)[] ModuleKeyMap =
    [
        (Module.Projects, "Projects"), (Module.Clients, "Clients"), (Module.Suppliers, "Suppliers"),
        (Module.Cashier, "Cashier"), (Module.Settings, "Settings"), (Module.Employees, "Employees"),
        (Module.Invoices, "Invoices"),
        (Module.Company, "Company"),
        (Module.Leases, "Leases"),
        (Module.Units, "Units"),
        (Module.Reserves, "Reserves")
    ];

    public async Task<List<DocumentItemDto>> GetExpiringAsync(int withinDays = 30)
    {
        var cutoff = DateTime.Today.AddDays(withinDays);
        var files = await (await VisibleToMeAsync())
            .Where(f => f.ExpiryDate != null && f.ExpiryDate < cutoff.AddDays(1))
            .OrderBy(f => f.ExpiryDate)
            .ToListAsync();

        var items = files.ConvertAll(f => new DocumentItemDto
        {
            Id = f.Id, Name = f.Name, FileName = f.FileName, ContentType = f.ContentType,
            DocumentType = f.DocumentType, Length = f.Length, Url = f.Url, Module = f.Module,
            ModuleId = f.ModuleId,
            CreationTime = f.CreationTime, ExpiryDate = f.ExpiryDate
        });
        await FillOwnerNamesAsync(items);
        return items;
    }

    // Everything but the binary itself: the grid only lists the documents, and
    // reading every file's bytes along with it would make the list slow.
    public async Task<List<DocumentItemDto>> GetAllDocumentsAsync()
    {
        var files = await (await VisibleToMeAsync()).AsNoTracking().OrderByDescending(f => f.CreationTime)
            .Select(f => new DocumentItemDto
            {
                Id = f.Id, Name = f.Name, FileName = f.FileName, ContentType = f.ContentType,
                DocumentType = f.DocumentType, Length = f.Length, Url = f.Url, Module = f.Module,
                ModuleId = f.ModuleId,
                CreationTime = f.CreationTime,
                ExpiryDate = f.ExpiryDate,
                IsLocalOnly = f.Content == null && f.StoragePath == null && f.Length > 0,
                // A sentence rather than the text: the whole list is read into memory,
                // and a summary is all the grid needs to find a file by.
                AiReadSummary = f.AiReadSummary
            })
            .ToListAsync();

        await FillOwnerNamesAsync(files);
        return files;
    }

    // Fills in the name of the entity each document belongs to, asked for all
    // modules in a single call.
    private async Task FillOwnerNamesAsync(List<DocumentItemDto> files)
    {
        if (_ownerNameResolver == null) return;
        var byModule = files
            .Where(f => f.ModuleId is not null && f.Module is not null)
            .GroupBy(f => f.Module!.Value)
            .ToDictionary(
                group => group.Key,
                group => (IReadOnlyCollection<Guid>)group.Select(f => f.ModuleId!.Value).Distinct().ToList());
        if (byModule.Count == 0) return;

        var names = await _ownerNameResolver.GetOwnerNamesAsync(byModule);
        foreach (var file in files.Where(f => f.ModuleId is not null && f.Module is not null))
        {
            file.OwnerName = names.GetValueOrDefault((file.Module!.Value, file.ModuleId!.Value));
        }
    }

    // Reads a document's bytes: from its row, else from the shared store. A
    // missing id reads as nothing.
    public async Task<StoredBytes> ReadBytesAsync(Guid id)
    {
        var file = await Repository.GetAll().AsNoTracking().FirstOrDefaultAsync(f => f.Id == id);
        if (file is null) return StoredBytes.Missing(StoredBytesState.Empty);

        if (file.Content is { Length: > 0 }) return StoredBytes.Available(file.Content);

        // Without a reader, or with the reader unable to produce the file, the
        // state says so, rather than reading as a document that simply is not
        // there.
        if (!string.IsNullOrWhiteSpace(file.StoragePath))
        {
            var storedBytes =
                _sharedStorage is not null && await _sharedStorage.ReadAsync(file.StoragePath) is { Length: > 0 } read
                    ? read
                    : null;

            return storedBytes is not null
                ? StoredBytes.Available(storedBytes)
                : StoredBytes.Missing(StoredBytesState.Unreachable);
        }

        if (file.LostAt.HasValue) return StoredBytes.Missing(StoredBytesState.Lost);

        return StoredBytes.Missing(file.Length > 0 ? StoredBytesState.Unreachable : StoredBytesState.Empty);
    }

    public Task<int> CountStrandedDocumentsAsync() =>
        // Current rows that claim a length but whose bytes are nowhere: no content,
        // no storage path, and not yet marked as lost.
        Current().CountAsync(f => f.Content == null && f.StoragePath == null && f.LostAt == null && f.Length > 0);

    public async Task<byte[]?> GetContentAsync(Guid id)
    {
        if (!await MayIReadAsync(id)) return null;

        var bytes = await ReadBytesAsync(id);
        if (bytes.Content is { Length: > 0 }) await RecordReadAsync(id, nameof(GetContentAsync));

        return bytes.Content;
    }

    // A document whose entity the caller may not look at is not his to read.
    private async Task<bool> MayIReadAsync(Guid id)
    {
        var file = await (await VisibleToMeAsync()).AsNoTracking().AnyAsync(f => f.Id == id);

        return file ||
               // Reading an old version: allowed when the current row it belongs
               // to is visible, since the query above holds current rows only.
               await (await VisibleToMeAsync()).AsNoTracking()
                   .AnyAsync(f => Repository.GetAll().Any(v => v.Id == id && v.ParentFileId == f.Id));
    }

    // Opens a document with the default application: from the shared store, from
    // a copy already on this machine, or from its bytes written to a temporary folder.
    public async Task<bool> OpenFileById(Guid id)
    {
        if (!await MayIReadAsync(id)) return false;

        File file;
        try
        {
            file = await Repository.GetAsync(id);
        }
        catch (Exception)
        {
            return false;
        }

        // The shared copy, when there is one and it can be reached: the store is
        // the file, and a temp file would be a second copy to fall behind it.
        if (!string.IsNullOrWhiteSpace(file.StoragePath) && _sharedStorage is not null &&
            await _sharedStorage.ResolveAsync(file.StoragePath) is { } sharedPath)
        {
            UrlUtils.OpenUrl(sharedPath);
            return true;
        }

        // Then a copy already on this machine.
        if (!string.IsNullOrWhiteSpace(file.Url) && System.IO.File.Exists(file.Url))
        {
            UrlUtils.OpenUrl(file.Url);
            return true;
        }

        if (file.Content == null || file.Content.Length == 0) return false;

        var folder = System.IO.Path.Join(System.IO.Path.GetTempPath(), "CytaVexTemps");
        if (!System.IO.Directory.Exists(folder)) System.IO.Directory.CreateDirectory(folder);
        // The extension follows the content type, else the file name, else .docx,
        // so the shell opens the file with the matching application.
        var extension = DocumentMedia.Extension(file.ContentType);
        if (string.IsNullOrWhiteSpace(extension))
            extension = System.IO.Path.GetExtension(file.FileName);
        if (string.IsNullOrWhiteSpace(extension))
            extension = ".docx";

        // The file name may already carry the extension; strip it so it is not
        // doubled below.
        var baseName = System.IO.Path.GetFileName(file.FileName ?? "document");
        if (baseName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            baseName = baseName[..^extension.Length];

        // Every version can sit in its own row with the same display file name.
        // Keep the temp copy obvious and independent per row while preserving the
        // real filename in the path.
        if (file.ParentFileId != null)
            baseName += " (v" + Math.Max(1, file.Version) + ")";

        baseName += extension;

        var tempFilePath = System.IO.Path.Join(folder, baseName);
        await System.IO.File.WriteAllBytesAsync(tempFilePath, file.Content);
        UrlUtils.OpenUrl(tempFilePath);

        // Recorded only when the document's own bytes were written out here.
        await RecordReadAsync(id, nameof(OpenFileById));

        return true;
    }

    private Task RecordReadAsync(Guid id, string methodName)
        => _audit.RecordAccessAsync(nameof(File), id.ToString(), methodName);

    public async Task<List<File>> GetAllFileByClient(Guid clientId)
    {
        var query = await VisibleToMeAsync();
        var files = await query.AsNoTracking()
            .Where(f => f.Module == Module.Clients && f.ModuleId == clientId)
            .OrderByDescending(f => f.CreationTime)
            .ToListAsync();
        return files;
    }
}
