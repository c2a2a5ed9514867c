/*
 * Describes a stored cashier name as filled from CashierName by ABP AutoMapper, with its default
 * flag and related Cashier entities.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Cashiers;
using System;
using System.Collections.Generic;


namespace cytaVex.Cashiers.Dtos
{
    [AutoMapFrom(typeof(CashierName))]
    public class CashierNameDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public List<Cashier> Cashiers { get; set; }
    }

}
