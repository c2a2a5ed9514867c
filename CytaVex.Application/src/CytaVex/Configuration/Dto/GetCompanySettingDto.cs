/*
 * Same fields and limits as the edit DTO, a Guid Id plus required, length-capped name, address,
 * email and phone.
 */
using Abp.Application.Services.Dto;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Configuration.Dto;

public class GetCompanySettingDto : EntityDto<Guid>
{
    [Required]
    [StringLength(128)]
    public string Name { get; set; }

    [Required]
    [StringLength(256)]
    public string Address { get; set; }

    [Required]
    [StringLength(256)]
    [EmailAddress]
    public string Email { get; set; }

    [Required]
    [StringLength(16)]
    public string Phone { get; set; }
}
