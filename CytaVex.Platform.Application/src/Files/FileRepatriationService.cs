/*
 * Finds uploaded files whose bytes exist only as a path on the machine they were deposited from,
 * lists them with their depositors' names, and copies them into shared storage. A file counts as
 * stranded when it is top-level, has no inline content and no storage path, and has a positive
 * length. The two lists split these files by whether LostAt is set, while the repatriation paths
 * ignore LostAt. A move reads the local file, stores it, and writes the returned storage path and
 * real length onto the row, which the caller then saves. Once saved, the row has a storage path
 * and drops out of every stranded query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CytaVex.Authorization.Users;
using CytaVex.Domain;
using File = CytaVex.Files.File;
namespace CytaVex.Files;

public class FileRepatriationService : IFileRepatriationService
{
    private readonly IRepository<File, Guid> _files;
    private readonly IRepository<User, long> _users;
    private readonly ISharedFileStorageService _storage;
    private readonly IUnitOfWork _unitOfWork;

    public FileRepatriationService(IRepository<File, Guid> files, IRepository<User, long> users, ISharedFileStorageService storage, IUnitOfWork unitOfWork)
    {
        _files = files;
        _users = users;
        _storage = storage;
        _unitOfWork = unitOfWork;
    }

    public Task<List<StrandedFileDto>> GetStrandedAsync() => ListAsync(lost: false);

    public Task<List<StrandedFileDto>> GetLostAsync() => ListAsync(lost: true);

    private async Task<List<StrandedFileDto>> ListAsync(bool lost)
    {
        // The query is read-only because the rows are only projected into DTOs, so change tracking
        // is off, and the largest files come first.
        var rows = await _files.GetAll().AsNoTracking()
            .Where(file => file.ParentFileId == null && file.Content == null && file.StoragePath == null && file.Length > 0 && (lost ? file.LostAt != null : file.LostAt == null))
            .OrderByDescending(file => file.Length)
            .ToListAsync();

        var names = await DepositorNamesAsync(rows);

        // Name falls back to FileName when blank. DepositedBy is empty when the creator is unset
        // or is not found among the users. IsOnThisMachine checks the local disk for each row.
        return rows.Select(file => new StrandedFileDto
        {
            Id = file.Id,
            Name = string.IsNullOrWhiteSpace(file.Name) ? file.FileName : file.Name,
            FileName = file.FileName ?? string.Empty,
            Length = file.Length,
            Module = file.Module,
            ModuleId = file.ModuleId,
            CreationTime = file.CreationTime,
            Path = file.Url ?? string.Empty,
            DepositedBy = file.CreatorUserId is { } cuid ? names.GetValueOrDefault(cuid, string.Empty) : string.Empty,
            IsOnThisMachine = HoldsIt(file),
            LostAt = file.LostAt
        }).ToList();
    }

    private async Task<Dictionary<long, string>> DepositorNamesAsync(List<File> rows)
    {
        // Distinct ids keep the lookup short. When there are none, the user query is skipped and
        // an empty map is returned.
        var ids = rows.Where(file => file.CreatorUserId != null).Select(file => file.CreatorUserId!.Value).Distinct().ToList();
        if (ids.Count == 0) return new Dictionary<long, string>();

        // The full name is Name, a space and Surname, trimmed, so a user with Name "Ann" and an
        // empty surname becomes "Ann".
        return await _users.GetAll().AsNoTracking()
            .Where(user => ids.Contains(user.Id))
            .ToDictionaryAsync(user => user.Id, user => (user.Name + " " + user.Surname).Trim());
    }

    /// <summary>
    /// True only when Url is non-blank and a file exists at that path on the machine running this
    /// code.
    /// </summary>
    private static bool HoldsIt(File file) => !string.IsNullOrWhiteSpace(file.Url) && System.IO.File.Exists(file.Url);

    public async Task<RepatriationResultDto> RepatriateFromThisMachineAsync()
    {
        var moved = 0;
        var notHere = 0;
        var failed = 0;

        // Lost files are included here, since Stranded does not filter on LostAt.
        var rows = await Stranded().ToListAsync();
        try
        {
            foreach (var file in rows)
            {
                // A file that is not on this disk is counted and skipped, and its row stays
                // stranded.
                if (!HoldsIt(file)) { notHere++; continue; }
                // A file that cannot be read or stored is counted and the batch goes on. A shared
                // storage that is not set or not reachable ends the batch, with its reason.
                try
                {
                    if (await MoveAsync(file)) moved++;
                    else failed++;
                }
                catch (Exception ex) when (ex is not AppException)
                {
                    failed++;
                }
            }
        }
        finally
        {
            // A single save at the end writes the storage paths of all moved files together, also
            // when the storage ends the batch part way.
            await _unitOfWork.SaveChangesAsync();
        }
        return new RepatriationResultDto(moved, notHere, failed);
    }

    public async Task<bool> RepatriateAsync(Guid fileId)
    {
        // Stranded is not marked AsNoTracking, so the storage path set by MoveAsync can be saved.
        // An unknown or already stored file gives null, and the method returns false.
        var file = await Stranded().FirstOrDefaultAsync(f => f.Id == fileId);
        if (file is null || !HoldsIt(file)) return false;

        // Unlike the batch, read or storage errors are not caught here, so they reach the caller
        // and nothing is saved.
        var moved = await MoveAsync(file);
        await _unitOfWork.SaveChangesAsync();
        return moved;
    }

    private async Task<bool> MoveAsync(File row)
    {
        // The whole file is read into memory before it is stored.
        var bytes = await System.IO.File.ReadAllBytesAsync(row.Url!);

        // The key is FileKey, or the id as 32 hex digits without hyphens ("N" format) when FileKey
        // is null. Length is reset to the byte count actually read.
        row.StoragePath = await _storage.StoreAsync(row.FileKey ?? row.Id.ToString("N"), row.ContentType, bytes);
        row.Length = bytes.LongLength;
        return true;
    }

    public async Task MarkLostAsync(Guid fileId)
    {
        var file = await _files.GetAsync(fileId);
        // Because of ??=, marking a file lost again keeps its first LostAt, which is in local
        // time.
        file.LostAt ??= DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task MarkFoundAsync(Guid fileId)
    {
        var file = await _files.GetAsync(fileId);
        // Clearing LostAt moves the file from the lost list back to the stranded list.
        file.LostAt = null;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Uses the same filter as ListAsync without the LostAt split, and is not marked AsNoTracking,
    /// so edits to these rows can be written by SaveChangesAsync.
    /// </summary>
    private IQueryable<File> Stranded() =>
        _files.GetAll().Where(f => f.ParentFileId == null && f.Content == null && f.StoragePath == null && f.Length > 0);
}
