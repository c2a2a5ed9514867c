/*
 * Aggregated figures for one project. It counts premises, blocs, floors, apartments and parkings,
 * including available, sold and reserved apartments. It also holds total size and money totals
 * split by payer and by cash, bank or credit.
 */
namespace CytaVex.Projects.Dtos;

public class ProjectStatsDto : EntityDto<Guid>
{
    public int PremiseCount { get; set; }
    public int BlocCount { get; set; }
    public int FloorCount { get; set; }
    public int ApartmentCount { get; set; }
    public int AvailableApartmentCount { get; set; }
    public int SoldApartmentCount { get; set; }
    public int ReserveApartmentCount { get; set; }
    public int ParkingCount { get; set; }
    public int AvailableParkingCount { get; set; }
    public int AvailablePremiseCount { get; set; }
    public double TotalSize { get; set; }
    public decimal? TotalPrice { get; set; }
    public decimal? PaymentByClient { get; set; }
    public decimal? PaymentBySupplier { get; set; }
    public decimal? TotalPayment { get; set; }
    public decimal? PaymentByCash { get; set; }
    public decimal? PaymentByBank { get; set; }
    public decimal? PaymentByCredit { get; set; }
    public double PrograssBar { get; set; }
    /// <summary>
    /// A null total or client payment counts as 0. For example, TotalPrice 100000 with
    /// PaymentByClient 40000 gives 60000, and both null gives 0. Supplier payments are not
    /// subtracted.
    /// </summary>
    public decimal? RestOfPayments => (TotalPrice ?? 0) - (PaymentByClient ?? 0);
}
