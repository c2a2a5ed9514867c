/*
 * Registers Mapster mappings in both directions between the File entity and FileDto, matching
 * members by name.
 */
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using CytaVex.Domain;
using CytaVex.Files.Dtos;
namespace CytaVex.Files;
public class FileMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<File, FileDto>();
        config.NewConfig<FileDto, File>();
    }
}
