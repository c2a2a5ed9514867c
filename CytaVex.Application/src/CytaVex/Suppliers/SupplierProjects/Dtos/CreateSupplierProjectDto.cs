/*
 * Carries the input for creating a supplier engagement on a carrier or project, with amounts,
 * payment type and status, and file, cashier and allocation references. Its only logic is the
 * carrier fallback in EffectiveCarrier, which CreateAsync and the mapping profile both read.
 */
using CytaVex.Carriers;
using CytaVex.Enums;
using CytaVex.Files.Dtos;
using CytaVex.Domain;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Suppliers.Dtos;
using System;
using CytaVex.Allocations;

namespace CytaVex.Suppliers.SupplierProjects.Dtos
{
    public class CreateSupplierProjectDto
    {
        public Guid SupplierId { get; set; }
        public GetSupplierDto Supplier { get; set; }
        public Guid? ProjectId { get; set; }
        public CarrierRef? Carrier { get; set; }
        /// <summary>
        /// An explicit Carrier always wins; otherwise a ProjectId produces a carrier of kind
        /// "promotion" with that id; with neither, the result is null. Example: Carrier null and
        /// ProjectId P give CarrierRef("promotion", P).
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
