/*
 * Carries the input for editing a supplier engagement, with the same fields as the create input
 * plus the Guid key from EntityDto<Guid>. The mapping profile ignores its navigation properties on
 * edit, so only the flat ids and values reach the loaded row.
 */
using CytaVex.Files.Dtos;
using CytaVex.Domain;
using CytaVex.Projects.Dtos;
using CytaVex.Cashiers.Dtos;
using CytaVex.Suppliers.Dtos;
using CytaVex.Enums;
using CytaVex.Projects;
using System;
using CytaVex.Allocations;
using CytaVex.Carriers;

namespace CytaVex.Suppliers.SupplierProjects.Dtos
{
    public class EditSupplierProjectDto: EntityDto<Guid>
    {
        public Guid SupplierId { get; set; }
        public GetSupplierDto Supplier { get; set; }
        public Guid? ProjectId { get; set; }
        public CarrierRef? Carrier { get; set; }
        /// <summary>
        /// Same fallback as on create: Carrier when set, otherwise a "promotion" carrier built from
        /// ProjectId, otherwise null. UpdateAsync checks the allocation against this value, and the
        /// mapping applies it through SetCarrier.
        /// </summary>
        public CarrierRef? EffectiveCarrier => Carrier ?? (ProjectId is { } pid ? new CarrierRef("promotion", pid) : null);
        public GetProjectDto Project { get; set; }
        public decimal? Amount { get; set; }
        public string Description { get; set; }
        public string Reference { get; set; }
        public FileDto File { get; set; }
        public Guid? FileId { get; set; }
        public PaymentType PaymentType { get; set; }
        public PaymentStatus Status { get; set; }
        public DateTime Date { get; set; }
        public GetCashierDto Cashier { get; set; }
        public Guid? CashierId { get; set; }
        public AllocationRef? Allocation { get; set; }
        public Guid? CategoryId { get; set; }
        public Category Category { get; set; }
        public decimal? PendingAmount { get; set; }
    }

}
