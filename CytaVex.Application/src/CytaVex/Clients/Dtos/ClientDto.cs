/*
 * Data shapes for clients, their statistics and countries, turned into object mappings by ABP's
 * AutoMapper attributes so no hand-written conversion is needed. Statistics map both ways; country
 * and client-creation shapes map only toward their entities.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using AutoMapper;
using cytaVex.Clients;
using cytaVex.Countries.Dtos;
using cytaVex.ProfilePictures.Dtos;
using cytaVex.Professions.Dtos;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Clients.Dtos;
/// <summary>
/// AutoMap registers mappings both to and from ClientStats, matching members by name.
/// </summary>
[AutoMap(typeof(ClientStats))]

public class ClientStatsDto: FullAuditedEntityDto<Guid>
{

    public int AppartmentCount { get; set; }
    public int LocauxCount { get; set; }
    public int ParkingCount { get; set; }
    public decimal? TotalPayment { get; set; }
    public decimal? RestTotalPayment { get; set; }
    public decimal? PrograssBar { get; set; }
    /// <summary>
    /// Holds the Client entity type itself, not a DTO, beside the ClientId key.
    /// </summary>
    public Client Client { get; set; }
    public virtual Guid ClientId { get; set; }
}
[AutoMapTo(typeof(Country))]
public class CountryDto : EntityDto<Guid>
{
    public string Name { get; set; }
}
/// <summary>
/// AutoMapTo registers only the DTO-to-Client direction.
/// </summary>
[AutoMapTo(typeof(Client))]
public class CreateClientDto : EntityDto<Guid>
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string Address { get; set; }
    public double Payment { get; set; }
    public DateOnly? BirthDate { get; set; }
    public string? BirthPlace { get; set; }    

    public string? SecondPhoneNumber { get; set; }

    public string? Facebook { get; set; }

    public string? Twitter { get; set; }

    public string? Instagram { get; set; }

    public Guid? CountryId { get; set; }

    public Guid? ProfilePictureId { get; set; }

    public Guid? GroupId { get; set; }

    public Guid? ProfessionId { get; set; }

    /// <summary>
    /// Tag identifiers travel as one string, not a list.
    /// </summary>
    public string? TagIds { get; set; }
    public ClientStatsDto Stats { get; set; }
    
   
  
    
}
