/*
 * Input for creating a project: name, location, description, draft flag, status, date, and
 * reference prices per square metre and per parking. It also takes nested create DTOs for
 * parkings, premises and blocs, plus optional stats. Only Name carries [Required]. Name starts as
 * default!, which is null with the nullable warning suppressed, until binding fills it.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Enums;
using CytaVex.Projects.Blocs.Dtos;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises.Dtos;

namespace CytaVex.Projects.Dtos;

public class CreateProjectDto
{
    [Required]
    public string Name { get; set; } = default!;

    public string? Address { get; set; }
    public string? City { get; set; }
    public string? Country { get; set; }
    public string? Latitude { get; set; }
    public string? Longitute { get; set; }
    public string? Description { get; set; }
    public bool IsDraft { get; set; }
    public List<CreateParkingDto>? Parkings { get; set; }
    public List<CreatePremiseDto>? Premises { get; set; }
    public List<CreateBlocDto> Blocs { get; set; }
    public ProjectStatsDto? ProjectStats { get; set; }
    public ProjectStatus CurrentProjectStatus { get; set; }
    public DateTime? ProjectDate { get; set; }
    public decimal? ReferencePriceByM2 { get; set; }
    public decimal? ReferencePriceByParking { get; set; }
}
