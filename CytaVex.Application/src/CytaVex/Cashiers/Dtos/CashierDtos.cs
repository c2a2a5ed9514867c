/*
 * Declares the input, output and query shapes for cashier records. The create and edit DTOs are
 * mapped onto Cashier by ABP AutoMapper attributes. GetCashierDto is mapped from Cashier and adds
 * the nested CashierName entity and a GetProjectDto. The paged request extends ABP's skip and take
 * paging with optional filters. Three enums at the end declare fixed numbered members.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Clients;
using cytaVex.Enums;
using cytaVex.Projects;
using cytaVex.Projects.Dtos;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Cashiers.Dtos
{
    [AutoMapTo(typeof(Cashier))]
    public class CreateCashierDto
    {
        /// <summary>
        /// Being a non-nullable enum, an omitted value binds to the member numbered 0 and still
        /// satisfies Required.
        /// </summary>
        [Required]
        public CashierType CashierType { get; set; }
        [Required]
        public DateTime Date { get; set; }
        /// <summary>
        /// The type is nullable, so a missing amount binds as null, and Required is then what
        /// rejects it during validation.
        /// </summary>
        [Required]
        public decimal? Amount { get; set; }
        public string? Comment { get; set; }
        public CashierEntityType? EntityType { get; set; }
        public Guid? EntityId { get; set; }
        public Guid? CashierNameId { get; set; }
        /// <summary>
        /// Unlike CashierType, this has no Required attribute, so when unset it takes the enum's
        /// zero value.
        /// </summary>
        public TransactionType TransactionType { get; set; }
        public Guid? ProjectId { get; set; }
        public CashierPropertyType? PropertyType { get; set; }
        public Guid? PropertyId { get; set; }
        public Guid? AttachmentId { get; set; }
        public bool IsRemoved { get; set; } = false;
        //reference column
        public string? Reference { get; set; }
    }


    /// <summary>
    /// Carries the same fields as CreateCashierDto plus the Id inherited from
    /// EntityDto&lt;Guid&gt;, which identifies the row to edit.
    /// </summary>
    [AutoMapTo(typeof(Cashier))]
    public class EditCashierDto : EntityDto<Guid>
    {
        [Required]
        public CashierType CashierType { get; set; }
        [Required]
        public DateTime Date { get; set; }
        [Required]
        public decimal? Amount { get; set; }
        public string? Comment { get; set; }
        public CashierEntityType? EntityType { get; set; }
        public Guid? EntityId { get; set; }
        public Guid? CashierNameId { get; set; }
        public TransactionType TransactionType { get; set; }
        public Guid? ProjectId { get; set; }
        public CashierPropertyType? PropertyType { get; set; }
        public Guid? PropertyId { get; set; }
        public Guid? AttachmentId { get; set; }
        public bool IsRemoved { get; set; } = false;
        //reference column
        public string? Reference { get; set; }
    }

    [AutoMapFrom(typeof(Cashier))]
    public class GetCashierDto : EntityDto<Guid>
    {
        [Required]
        public CashierType CashierType { get; set; }
        [Required]
        public DateTime Date { get; set; }
        /// <summary>
        /// The amount is a double here, while the create and edit DTOs carry decimal?.
        /// </summary>
        [Required]
        public double Amount { get; set; }
        public string? Comment { get; set; }
        public CashierEntityType? EntityType { get; set; }
        public Guid? EntityId { get; set; }
        /// <summary>
        /// This exposes the CashierName entity itself rather than CashierNameDto.
        /// </summary>
        public CashierName CashierName { get; set; }
        public Guid? CashierNameId { get; set; }
       public TransactionType TransactionType { get; set; }
        public Guid? ProjectId { get; set; }
        public GetProjectDto? Project { get; set; }
        public CashierPropertyType? PropertyType { get; set; }
        public Guid? PropertyId { get; set; }
        public Guid? AttachmentId { get; set; }
        public bool IsRemoved { get; set; } = false;
        //reference column
        public string? Reference { get; set; }
    }
    /// <summary>
    /// Each added filter is nullable, so a request may leave any of them unset and send only paging
    /// values.
    /// </summary>
    public class PagedCashierResultRequestDto : PagedResultRequestDto
    {
        public CashierType? CashierType { get; set; }
        public TransactionType? TransactionType { get; set; }
        public CashierEntityType? EntityType { get; set; }
        /// <summary>
        /// StartDate and EndDate are separate nullable values, so either bound can be given without
        /// the other.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public Guid? CashierNameId { get; set; }
    }

    /// <summary>
    /// The members have explicit numbers, so their stored or sent values stay fixed if members are
    /// reordered.
    /// </summary>
    public enum CashierEntityTypeDto
    {
        None = 0,
        Client = 1,
        Supplier = 2,
        Employee = 3,
    };

    public enum CashierTypeDto
    {
        Cash = 0,
        Cheque = 1,
        Transfer = 2,
    };

    public enum CashierPropertyTypeDto
    {
        Appartment = 0,
        Parking = 1,
        Premise = 2,
    };
}
