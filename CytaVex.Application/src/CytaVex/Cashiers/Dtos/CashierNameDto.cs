/*
 * Transfers a cashier subject label with its default flag and its linked cashier entries.
 */
using CytaVex.Domain;

namespace CytaVex.Cashiers.Dtos
{
    public class CashierNameDto : EntityDto<Guid>
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public List<Cashier> Cashiers { get; set; }
    }
}
