/*
 * Carries a project for display, mapped from Project by AutoMapper, together with its premises,
 * modes, parkings, blocs and suppliers. Every count property is worked out from those lists and
 * returns 0 when its list is null.
 */
using Abp.Application.Services.Dto;
using System;
using System.Collections.Generic;
using Abp.AutoMapper;
using cytaVex.Enums;
using cytaVex.Suppliers;
using cytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using cytaVex.Projects.Blocs.Dtos;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Projects.Premises.Dtos;

namespace cytaVex.Projects.Dtos;
    [AutoMapFrom(typeof(Project))]
    public class GetProjectDto : EntityDto<Guid>
    {
    public bool IsDraft { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string? Latitude { get; set; }
    public string? Longitute { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Computed from Blocs on each read. It gives 0 when Blocs is null and always equals BlocsCount
    /// below.
    /// </summary>
    public int BlocksQty { get { return Blocs?.Count ?? 0; } }
    public int ParkingCount { get { return Parkings?.Count ?? 0; } }
    public double TotalCost { get; set; }
    public double OverAllTotal { get; set; }
    public double Progress { get; set; }
    public ProjectStatus CurrentProjectStatus { get; set; }
    public DateTime ProjectDate { get; set; }
    /// <summary>
    /// The empty setter accepts any assigned value and discards it, so the getter always reports
    /// the current Premises count. BlocsCount and NumberOfParking work the same way.
    /// </summary>
    public int PremisesCount { get {
            if (Premises != null)
            {
                return Premises.Count;
            }
            else
                return 0;
        }
        set { }
    
    }
    public int BlocsCount { get
        {
            if (Blocs != null)
            {
                return Blocs.Count;
            }
            else
                return 0;
        }
        set { }
    }

    public int NumberOfParking
    {
        get
        {
            if (Parkings != null)
            {
                return Parkings.Count;
            }
            else
                return 0;
        }
        set { }
    }
    public List<GetPremiseDto> Premises{ get; set; }
    public List<GetModeDto> Modes { get; set; }
    public List<GetParkingDto> Parkings { get; set; }
    public List<GetBlocDto> Blocs { get; set; }
    public List<SupplierProject> Suppliers { get; set; }
    public decimal? ReferencePriceByM2 { get; set; }

}
