/*
 * Input for creating a single parking, mapped onto Parking. The parking's total price may be
 * omitted.
 */
using System.ComponentModel.DataAnnotations;
using Abp.AutoMapper;

namespace cytaVex.Projects.Parkings.Dtos;

[AutoMapTo(typeof(Parking))]
public class CreateParkingDto
{
    [Required] public string Name { get; set; }
    [Required] public virtual Guid ProjectId { get; set; }
    public decimal? TotalPrice { get; set; }
}
