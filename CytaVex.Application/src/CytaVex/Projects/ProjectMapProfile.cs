/*
 * Registers Mapster mappings between Project and its create, edit and read DTOs, each configured
 * in both directions.
 */
using CytaVex.Projects.Dtos;
using Mapster;

namespace CytaVex.Projects;

public class ProjectMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<Project, GetProjectDto>().TwoWays();
        config.NewConfig<CreateProjectDto, Project>().TwoWays();
        // When an edit DTO is mapped onto a Project, Blocs, Premises, Parkings and ProjectStats
        // are not set from the DTO.
        config.NewConfig<EditProjectDto, Project>().TwoWays()
            .Ignore(project => project.Blocs)
            .Ignore(project => project.Premises)
            .Ignore(project => project.Parkings)
            .Ignore(project => project.ProjectStats);
    }
}
