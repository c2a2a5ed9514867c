using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.Lists;

namespace CytaVex.Cashiers.Dtos
{
    /// <summary>
    /// The listing filter: the standard page request with the cashier module's own filters.
    /// </summary>
    public class PagedCashierResultRequestDto : PagedInputDto, ISortedRequest
    {
        public string? SortKey { get; set; }
        public bool SortDescending { get; set; }
        public string? Search { get; set; }
        public bool IsLoadWithRelationships { get; set; }
        public bool IsLoadWithOutTracking { get; set; }
        /// <summary>
        /// On by default, so a request returns one page unless it asks otherwise.
        /// </summary>
        public bool IsPageResult { get; set; } = true;

        /// <summary>
        /// Filters by means of payment; null leaves every means in.
        /// </summary>
        public CashierType? CashierType { get; set; }

        /// <summary>The kind of the movement (deposit, withdrawal, income, …).</summary>
        public TransactionType? TransactionType { get; set; }

        /// <summary>The kind of counterparty behind the movement (client, supplier or employee).</summary>
        public CashierEntityType? EntityType { get; set; }

        /// <summary>
        /// Optional date bounds; either may be left null.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        /// <summary>The subject label chosen on the cashier row.</summary>
        public Guid? CashierNameId { get; set; }

        /// <summary>The project the movements are attributed to. Optional.</summary>
        public Guid? ProjectId { get; set; }

        /// <summary>The client behind the movements. Optional.</summary>
        public Guid? ClientId { get; set; }

        /// <summary>The supplier behind the movements. Optional.</summary>
        public Guid? SupplierId { get; set; }

        /// <summary>The company bank account the movements went through. Optional.</summary>
        public Guid? BankAccountId { get; set; }

        /// <summary>What kind of element the transaction concerns — apartment, parking, premise, listing or whole project.</summary>
        public CashierPropertyType? PropertyType { get; set; }

        /// <summary>The apartment, parking, premise, listing or project concerned.</summary>
        public Guid? PropertyId { get; set; }
    }
}
