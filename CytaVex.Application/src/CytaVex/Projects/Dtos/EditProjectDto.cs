/*
 * Input for editing a project, keyed by Guid, with the creation fields plus nested edit DTOs for
 * blocs, premises and parkings. ApartmentModes holds ApartmentMode entities rather than DTOs.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Enums;
using CytaVex.Projects.Blocs.Dtos;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises.Dtos;

namespace CytaVex.Projects.Dtos;

public class EditProjectDto : EntityDto<Guid>
{
    [Required]
    public string Name { get; set; } = default!;

    public string? Address { get; set; }
    public string? City { get; set; }
    public string? Country { get; set; }
    public string? Description { get; set; }
    [Required]
    public bool IsDraft { get; set; }
    /// <summary>
    /// Latitude and Longitute default to the literal words "Latitude" and "Longitute". An edit that
    /// omits them therefore carries those words, not null.
    /// </summary>
    public string Latitude { get; set; } = "Latitude";
    public string Longitute { get; set; } = "Longitute";
    public List<EditBlocDto> Blocs { get; set; }
    public List<EditPremiseDto>? Premises { get; set; }
    public List<EditParkingDto>? Parkings { get; set; }
    public List<ApartmentMode> ApartmentModes { get; set; }
    public ProjectStatsDto? ProjectStats { get; set; }
    public ProjectStatus CurrentProjectStatus { get; set; }
    public DateTime? ProjectDate { get; set; }
    public decimal? ReferencePriceByM2 { get; set; }
    public decimal? ReferencePriceByParking { get; set; }
}
