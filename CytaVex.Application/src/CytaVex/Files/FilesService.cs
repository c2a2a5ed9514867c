/*
 * Stores, finds, lists, deletes and opens File entities through the ABP repository, on top of the
 * generated CRUD service. The single-file lookups and the delete catch any exception and report
 * failure as null, false or a silent return. Upload and CreateFileIfExist write the uploaded bytes
 * under LocalFiles/{id}/{name}, relative to the working directory, and insert an entity whose Id
 * is that same folder name. OpenFileById depends on that layout: when an entity has no Content, it
 * reads the bytes back from that path, copies them into a temp folder and opens the copy.
 */
using Abp.Application.Services;
using Abp.Domain.Repositories;
using Abp.Runtime.Validation;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace cytaVex.Files
{
    public class FilesService : AsyncCrudAppService<File, cytaVex.Files.Dtos.FileDto, Guid>, IFilesService
    {
        public FilesService(IRepository<File, Guid> repository) : base
            (repository)
        {

        }
        public async Task<string> GetFileNameById(Guid id)
        {
            try
            {
                // GetAsync throws when no entity has this id, so a missing id lands in the catch
                // and yields null rather than an exception.
                var file = await Repository.GetAsync(id);
                return file.FileName;
            }
            catch (Exception e)
            {

                return null;
            }
        }


        /// <summary>
        /// Get File by id
        /// </summary>
        /// <param name="id">File id</param>
        /// <returns>File get</returns>
        public async Task<File> GetFile(Guid id)
        {
            try
            {
                var file = await Repository.GetAsync(id);
                return file; 
            }
            catch (Exception e)
            {

                return null;
            }
        }

        public async Task<File> UploadFile(string fileName, string description, byte[] content)
        {
            var file = new File() { FileName = fileName, Description = description, Content = content };

            var bl = await Repository.InsertAsync(file);
            return bl; ;
        }

        public async Task<bool> DeleteFile(Guid id)
        {
            try
            {
                // Any exception from the delete, including one for a missing id, is turned into
                // false.
                await Repository.DeleteAsync(id);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public async Task<File> UpdateAsync(File file)
        {
            return await Repository.UpdateAsync(file);
        }

        public async Task<File> CreateAsync(File file)
        {
            return await Repository.InsertAsync(file);
        }

        public async Task<List<File>> GetAllFileByProject(Guid projectId)
        {
            // Matches on both Module and ModuleId, so a supplier or client file that shares the
            // same Guid is not returned; no match gives an empty list.
            return await Repository.GetAll().Where(f => f.Module == cytaVex.Enums.Module.Projet && f.ModuleId == projectId).ToListAsync();
        }

        public async Task<List<File>> GetAllFileBySupplier(Guid supplierId)
        {
            return await Repository.GetAll().Where(f => f.Module == cytaVex.Enums.Module.Supplier && f.ModuleId == supplierId).ToListAsync();
        }

        public async Task OpenFileById(Guid id)
        {
            File file;
            try
            {
                // An unknown id ends the method quietly, with nothing written or opened.
                file = await Repository.GetAsync(id);
            }
            catch (Exception ex)
            {
                return;
            }

            // Every opened file shares one folder under the system temp path, so opening two files
            // with the same name overwrites the earlier copy.
            var folderPath = Path.Join(Path.GetTempPath(), "CytaVexTemps");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            var folderFullPath = Path.GetFullPath(folderPath);
            // GetFileName keeps only the last segment of the stored name, so "docs/plan.pdf"
            // becomes "plan.pdf" inside the temp folder.
            var pathFile = Path.GetFullPath(Path.Join(folderFullPath, Path.GetFileName(file.FileName)));
            var folderPrefix = Path.EndsInDirectorySeparator(folderFullPath)
                ? folderFullPath
                : folderFullPath + Path.DirectorySeparatorChar;
            // Only write when the resolved path sits strictly inside the temp folder. The prefix
            // ends in a separator, so a sibling such as "CytaVexTempsX" fails the check, and equal
            // lengths mean the name resolved to the folder itself (for example an empty name).
            if (!pathFile.StartsWith(folderPrefix, StringComparison.Ordinal) || pathFile.Length == folderPrefix.Length)
            {
                return;
            }

            var content = file.Content;
            if (content == null)
            {
                // Files stored through Upload keep their bytes on disk under LocalFiles/{id}/name.
                var localPath = Path.Combine("LocalFiles", file.Id.ToString(), Path.GetFileName(file.FileName));
                // When the LocalFiles copy is missing, an empty array is used, so the temp file is
                // still created with zero bytes.
                content = System.IO.File.Exists(localPath) ? await System.IO.File.ReadAllBytesAsync(localPath) : Array.Empty<byte>();
            }
            await System.IO.File.WriteAllBytesAsync(pathFile, content);
            
            // The temp copy is left in place after it is opened.
            cytaVex.Helpers.UrlUtils.OpenUrl(pathFile);
        }
        public async Task<List<File>> GetAllFileByClient(Guid clientId)
        {
            return await Repository.GetAll().Where(f => f.Module == cytaVex.Enums.Module.Client && f.ModuleId == clientId).ToListAsync(); ;
        }
        public async Task<File> Upload(cytaVex.Files.Dtos.FileModel input)
        {
            if (input.File == null)
            {
                // Rejecting a missing file here means CreateFileIfExist can dereference input.File
                // without a check.
                throw new AbpValidationException("File is required");
            }

            // An empty root makes every LocalFiles path relative to the process working directory,
            // which matches the path OpenFileById reads from.
            var localRootPath = "";
            var localFileFolderName = "LocalFiles";
            // The file is stored whether or not a ProjectId comes with it.
            var file = await CreateFileIfExist(localRootPath, localFileFolderName, input);


            return file;
        }

        /// <summary>
        /// Create file if is not null
        /// </summary>
        /// <param name="rootPath">Root path</param>
        /// <param name="localFileFolderName">Folder name en element if exist</param>
        /// <param name="input">File structure</param>
        private async Task<File> CreateFileIfExist(string rootPath, string localFileFolderName,
            cytaVex.Files.Dtos.FileModel input)
        {
            // This Guid is used both as the entity Id and as the folder name, so the two stay
            // linked.
            var fileGuid = Guid.NewGuid();
            var fileName = Path.GetFileName(input.File.FileName);
            // FileKey takes a second, separate Guid, so it does not contain the entity Id.
            var fileKey = string.Format("{0}-{1}", Guid.NewGuid(), fileName);
            // For a name "a.pdf" and Id g, Url becomes "/LocalFiles/g/a.pdf"; Path.Combine
            // receives one already-joined string and returns it unchanged.
            var pathString =
                Path.Combine(string.Concat(new[]
                    { "/", localFileFolderName, "/", fileGuid.ToString(), "/", fileName }));

            var newFile = new File
            {
                Id = fileGuid,
                ContentType = input.File.ContentType,
                FileName = input.File.FileName,
                Name = input.File.FileName,
                Length = input.File.Length,
                FileKey = fileKey,
                Url = pathString
            };

            if (!Directory.Exists(Path.Combine(rootPath, localFileFolderName, fileGuid.ToString())))
            {
                Directory.CreateDirectory(Path.Combine(rootPath, localFileFolderName, fileGuid.ToString()));
            }

            if (input.File != null)
            {
                // An empty upload still gets its folder and its entity, but no file is written, so
                // OpenFileById would later produce an empty file.
                if (input.File.Length > 0)
                {
                    var localFilePath = Path.Combine(rootPath, localFileFolderName, fileGuid.ToString(), fileName);
                    // FileMode.Create replaces any existing file at this path; the using
                    // declaration closes the stream when the method returns.
                    using var stream = new FileStream(localFilePath, FileMode.Create);
                    await input.File.CopyToAsync(stream);
                }
            }

            // The bytes are written to disk before the insert, so a failed insert leaves the
            // folder and file behind with no entity.
            var file = await Repository.InsertAsync(newFile);
            return file;
        }
    }
}
