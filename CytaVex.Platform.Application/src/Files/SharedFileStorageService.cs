/*
 * Writes, finds and reads files under a shared storage root taken from the current company's
 * record. CheckAsync tests that root by creating it and writing, then deleting, a probe file.
 * StoreAsync stores bytes only when that check reports Ready, and returns a path relative to the
 * root. ResolveAsync and ReadAsync join that relative path back onto the root. The root is read
 * from the database again on every call.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CytaVex.Company;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Files;

/// <summary>
/// Root is null for NotConfigured and keeps the configured path for Ready and Unreachable.
/// </summary>
public sealed record SharedStorageStatus(SharedStorageState State, string? Root)
{
    public bool IsReady => State == SharedStorageState.Ready;
}

public class SharedFileStorageService(
    IRepository<Company.Company, Guid> companies,
    ICurrentCompany currentCompany
) : ISharedFileStorageService
{
    public async Task<SharedStorageStatus> CheckAsync()
    {
        var root = await RootAsync();
        if (string.IsNullOrWhiteSpace(root))
        {
            return new SharedStorageStatus(SharedStorageState.NotConfigured, null);
        }

        // Any failure to create the folder or to write or delete the probe is reported as
        // Unreachable instead of being thrown.
        try
        {
            Directory.CreateDirectory(root);
            var probe = Path.Combine(root, ".cytavex-probe");
            await System.IO.File.WriteAllTextAsync(probe, DateTime.UtcNow.ToString("O"));
            System.IO.File.Delete(probe);
            return new SharedStorageStatus(SharedStorageState.Ready, root);
        }
        catch (Exception)
        {
            return new SharedStorageStatus(SharedStorageState.Unreachable, root);
        }
    }

    public async Task<string> StoreAsync(string fileKey, string contentType, byte[] content)
    {
        var status = await CheckAsync();
        if (!status.IsReady)
        {
            throw new AppException(status.State == SharedStorageState.NotConfigured
                ? "SharedStorageNotConfigured"
                : "SharedStorageUnreachable");
        }

        // The folder is the company id in dashless N format.
        var companyId = currentCompany.CompanyId ?? Guid.Empty;
        var relative = LargeFileStorage.RelativePathFor(companyId, fileKey, contentType);
        var absolute = Path.Combine(status.Root!, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(absolute)!);
        await System.IO.File.WriteAllBytesAsync(absolute, content);
        // The root is not part of the returned path, so ResolveAsync joins it to whatever root is
        // configured when the file is read.
        return relative;
    }

    public async Task<string?> ResolveAsync(string? relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            return null;
        }

        var root = await RootAsync();
        if (string.IsNullOrWhiteSpace(root))
        {
            return null;
        }

        var absolute = Path.Combine(root, relativePath);
        // A missing file gives null, the same as a blank path or a root that is not configured.
        return System.IO.File.Exists(absolute) ? absolute : null;
    }

    public async Task<byte[]?> ReadAsync(string? relativePath)
    {
        var absolute = await ResolveAsync(relativePath);
        return absolute is null ? null : await System.IO.File.ReadAllBytesAsync(absolute);
    }

    private async Task<string?> RootAsync()
    {
        if (currentCompany.CompanyId is not { } companyId)
        {
            return null;
        }

        var company = await companies
            .GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Id == companyId);
        // A blank path counts as not configured, and surrounding whitespace is trimmed.
        return string.IsNullOrWhiteSpace(company?.SharedFileStoragePath)
            ? null
            : company.SharedFileStoragePath.Trim();
    }
}
