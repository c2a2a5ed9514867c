/*
 * Declares the file operations: create, read, update and delete with paging, raw upload and
 * deletion, listings by project, client, module or settings, paged and expiring document listings,
 * stranded counts, version history, and archiving of generated documents.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Files.Dtos;
using CytaVex.Enums;

namespace CytaVex.Files
{
    public interface IFilesService
    {
        Task<FileDto> GetAsync(Guid id);

        Task<PagedResultDto<FileDto>> GetAllAsync(PagedInputDto input);

        Task<FileDto> CreateAsync(FileDto input);

        Task UpdateAsync(FileDto input);

        Task DeleteAsync(Guid id);

        /// <summary>
        /// Le nom du fichier seul, sans son contenu.
        /// </summary>
        Task<string> GetFileNameById(Guid id);

        /// <summary>
        /// The methods from here to CreateAsync work on the File entity itself; the CreateAsync and
        /// UpdateAsync overloads differ from the ones above only by taking File instead of FileDto.
        /// </summary>
        Task<File> GetFile(Guid id);

        Task<File> UploadFile(string fileName, byte[] content);

        Task<bool> DeleteFile(Guid id);

        Task<File> UpdateAsync(File file);

        Task<File> CreateAsync(File file);

        Task<List<File>> GetAllFileByProject(Guid projectId);

        Task<List<File>> GetAllFileByClient(Guid clientId);

        Task<List<File>> GetAllSettingsFile();

        Task<List<File>> GetAllFileByModuleAndId(CytaVex.Enums.Module module, Guid id);

        Task<List<DocumentItemDto>> GetAllDocumentsAsync();

        Task<PagedDocumentsDto> GetPagedDocumentsAsync(PagedDocumentsRequestDto input);

        /// <summary>
        /// When withinDays is omitted, the window is 30 days.
        /// </summary>
        Task<List<DocumentItemDto>> GetExpiringAsync(int withinDays = 30);

        Task<bool> OpenFileById(Guid id);

        Task<byte[]> GetContentAsync(Guid id);

        /// <summary>
        /// Returns StoredBytes, while GetContentAsync above returns a bare byte array.
        /// </summary>
        Task<StoredBytes> ReadBytesAsync(Guid id);

        Task<int> CountStrandedDocumentsAsync();

        Task<List<FileVersionDto>> GetVersionsAsync(Guid fileId);

        /// <summary>
        /// moduleId is nullable, so a generated document can be archived without a record id.
        /// </summary>
        Task<File> ArchiveGeneratedAsync(string fileKey, CytaVex.Enums.Module module, Guid? moduleId, string documentType, string name, byte[] content, string contentType);
    }
}
