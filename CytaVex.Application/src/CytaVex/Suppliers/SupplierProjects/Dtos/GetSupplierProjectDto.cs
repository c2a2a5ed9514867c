/*
 * Shapes a supplier engagement for reading, with its supplier, project, file, cashier and category
 * as nested objects. Amount is computed rather than stored. The service fills AllocationName after
 * mapping.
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
using System.Collections.Generic;
using CytaVex.Allocations;

namespace CytaVex.Suppliers.SupplierProjects.Dtos
{
    public class GetSupplierProjectDto : EntityDto<Guid>
    {
        public Guid SupplierId { get; set; }
        public GetSupplierDto Supplier { get; set; }
        public Guid? ProjectId { get; set; }
        public CarrierRef? Carrier { get; set; }
        /// <summary>
        /// Resolves the carrier the same way as the input types, so a row that only has a ProjectId
        /// still reports a promotion carrier.
        /// </summary>
        public CarrierRef? EffectiveCarrier => Carrier ?? (ProjectId is { } pid ? new CarrierRef("promotion", pid) : null);
        public GetProjectDto Project { get; set; }
        public string Description { get; set; }
        public string Reference { get; set; }
        public FileDto File { get; set; }
        public Guid? FileId { get; set; }
        public PaymentType PaymentType { get; set; }
        public PaymentStatus Status { get; set; }
        public DateTime Date { get; set; }
        public Guid? CashierId { get; set; }
        public GetCashierDto Cashier { get; set; }
        public AllocationRef? Allocation { get; set; }

        /// <summary>
        /// Renseigné à l'affichage (jamais persisté : c'est un DTO) — cf. NamedAsync.
        /// </summary>
        public string AllocationName { get; set; }
        /// <summary>
        /// L'engagement porte une sortie de caisse : sa somme, pas le pendant (conforme à la trésorerie).
        /// </summary>
        public decimal? Amount => (Status == PaymentStatus.Paied
            ? Cashier?.Amount
            : PendingAmount).GetValueOrDefault();
        /// <summary>
        /// Amount reads this value unless Status is Paied. Example: with PendingAmount 500 and
        /// Cashier.Amount 300, Amount is 300 when paid and 500 otherwise. A paid row without a
        /// loaded Cashier gives 0, since GetValueOrDefault turns null into zero, so Amount is never
        /// null.
        /// </summary>
        public decimal? PendingAmount { get; set; }
        public Guid? CategoryId { get; set; }
        public Category Category { get; set; }
    }

}
