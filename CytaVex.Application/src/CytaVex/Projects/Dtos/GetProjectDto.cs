/*
 * Read model of a project: location, status, date, cost, overall total, progress and reference
 * prices, plus nested premises, modes, parkings, blocs and supplier links. Counts are computed
 * from the nested lists rather than stored. Each count returns the list's Count, or 0 when the
 * list is null.
 */
using CytaVex.Enums;
using CytaVex.Projects.Blocs;
using CytaVex.Projects.Blocs.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Suppliers;

namespace CytaVex.Projects.Dtos;

public class GetProjectDto : EntityDto<Guid>
{
    public bool IsDraft { get; set; }
    public string? Name { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? Country { get; set; }
    public string? Latitude { get; set; }
    public string? Longitute { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// BlocksQty and BlocsCount give the same number. For example, three blocs give 3 for both, and
    /// a null Blocs gives 0. ParkingCount and NumberOfParking pair up the same way.
    /// </summary>
    public int BlocksQty => Blocs?.Count ?? 0;
    public int ParkingCount => Parkings?.Count ?? 0;
    public double TotalCost { get; set; }
    public double OverAllTotal { get; set; }
    public double Progress { get; set; }
    public ProjectStatus CurrentProjectStatus { get; set; }

    public DateTime? ProjectDate { get; set; }
    /// <summary>
    /// The setters of PremisesCount, BlocsCount and NumberOfParking discard their value. A mapper
    /// or serializer writing them changes nothing, and the getters keep following the lists.
    /// </summary>
    public int PremisesCount
    {
        get
        {
            if (Premises != null) { return Premises.Count; }
            else { return 0; }
        }
        set
        {
        }
    }
    public int BlocsCount
    {
        get
        {
            if (Blocs != null) { return Blocs.Count; }
            else { return 0; }
        }
        set
        {
        }
    }
    public int NumberOfParking
    {
        get
        {
            if (Parkings != null) { return Parkings.Count; }
            else { return 0; }
        }
        set
        {
        }
    }
    public List<GetPremiseDto>? Premises { get; set; }
    public List<GetModeDto> Modes { get; set; }
    public List<GetParkingDto>? Parkings { get; set; }
    public List<GetBlocDto> Blocs { get; set; }
    /// <summary>
    /// Suppliers holds SupplierProject entities directly, not DTOs.
    /// </summary>
    public List<SupplierProject>? Suppliers { get; set; }
    public decimal? ReferencePriceByM2 { get; set; }
    public decimal? ReferencePriceByParking { get; set; }

}
