/*
 * Input for creating a project, mapped onto the Project entity by ABP's AutoMapTo attribute. The
 * attribute copies members whose names match. The nested lists for parkings, apartment modes,
 * premises and blocs, and the stats object, travel with the project in the same request.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Abp.AutoMapper;
using cytaVex.Projects.Blocs.Dtos;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Projects.Premises.Dtos;
using cytaVex.Projects.Apartments.Dtos;
using cytaVex.Enums;

namespace cytaVex.Projects.Dtos;

[AutoMapTo(typeof(Project))]
public class CreateProjectDto
{
    /// <summary>
    /// Validation rejects a request when Name or Longitute is missing, before the service code
    /// runs.
    /// </summary>
    [Required] public string Name { get; set; }
    public string Address { get; set; }
    public string Latitude { get; set; }
    [Required] public string Longitute { get; set; }
    public string Description { get; set; }
    [Required] public bool IsDraft { get; set; }
    public List<EditParkingDto> Parkings { get; set; }
    public List<ApartmentMode> ApartmentModes { get; set; }
    public List<CreatePremiseDto> Premises { get; set; }
    public List<CreateBlocDto> Blocs { get; set; }
    public ProjectStatsDto ProjectStats { get; set; }
    public ProjectStatus CurrentProjectStatus { get; set; }
    public DateTime ProjectDate { get; set; }
    /// <summary>
    /// Stays null when the caller gives no reference price per square metre.
    /// </summary>
    public decimal? ReferencePriceByM2 { get; set; }
}
