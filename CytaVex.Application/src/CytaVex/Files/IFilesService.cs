using Abp.Application.Services;
using Abp.Runtime.Session;
using cytaVex.Authentication;
using cytaVex.Files.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Files
{
    /// <summary>
    /// Beyond the inherited DTO CRUD, most members here work on the File entity directly.
    /// </summary>
    public interface IFilesService :
    IAsyncCrudAppService<FileDto, Guid>
    {
        /// <summary>
        /// Gets the name of the file with given id
        /// </summary>
        /// <returns>The file name</returns>
        Task<string> GetFileNameById(Guid id);

        /// <summary>
        /// Gets the file content of the file with given id
        /// </summary>
        /// <returns>The file to be returned to the client</returns>
        Task<File> GetFile(Guid id);

        /// <summary>
        /// Uploads a file as a new record or overrides content of an existing one
        /// </summary>
        /// <returns>Id of the uploaded/updated file</returns>
        Task<File> UploadFile(string fileName, string description, byte[] content);

   
   
        Task<bool> DeleteFile(Guid id);

        Task GetAllAsync(Abp.Application.Services.Dto.EntityDto<Guid> entityDto);

        /// <summary>
        /// Upload, UploadFile and CreateAsync all return the stored File entity rather than a DTO.
        /// </summary>
        Task<File> Upload(FileModel input);

        Task<File> UpdateAsync(File file);
        Task<File> CreateAsync(File file);
        /// <summary>
        /// Project, client and supplier lookups each return File entities for a single owner id.
        /// </summary>
        Task<List<File>> GetAllFileByProject(Guid projectId);
        Task<List<File>> GetAllFileByClient(Guid clientId);
        Task<List<File>> GetAllFileBySupplier(Guid supplierId);

        Task<File> UploadFile(FileModel input, string destinationPath);

 
  
        Task OpenFileById(Guid id);
    }
}
