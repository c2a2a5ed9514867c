/*
 * File data mapped from the storage File entity, plus an upload form model.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Storage;
using Microsoft.AspNetCore.Http;

namespace cytaVex.Files.Dtos;

[AutoMapFrom(typeof(File))]
public class FileDto : EntityDto<Guid>
{
    public string FileName { get; set; }
    public string ContentType { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Holds the whole file body in memory.
    /// </summary>
    public byte[] Content { get; set; }
}

public class FileModel
{
    /// <summary>
    /// Both properties are nullable, so a form can bind without a file or project.
    /// </summary>
    public IFormFile? File { get; set; }
    public Guid? ProjectId { get; set; }
}
