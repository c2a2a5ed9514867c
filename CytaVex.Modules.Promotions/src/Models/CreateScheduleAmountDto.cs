/*
 * Holds one payment schedule entry for an apartment and derives its Amount from Percentage of
 * TotalAppartmentAmount through ReactiveUI subscriptions set up in the constructor.
 */
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.Models
{
    public class CreateScheduleAmountDto : ReactiveObject
    {
        public Guid? Id { get; set; }
        [Reactive] public decimal TotalAppartmentAmount { get; set; }
        [Reactive] public DateTime PaymentDate { get; set; }
        [Reactive]
        [Required]
        [Range(0, 100)]
        public double Percentage { get; set; }
        [Reactive] public decimal Amount { get; set; }
        [Reactive] public PaymentStatus PaymentStatus { get; set; }
        [Reactive] public bool IsPaid { get; set; }
        [Reactive] public Guid? ClientId { get; set; }
        [Reactive] public int Counter { get; set; }
        [Reactive] public Guid? AppartmentId { get; set; }
        [Reactive] public string? ButtonContent { get; set; }
        [Reactive] public string? Color { get; set; }

        public CreateScheduleAmountDto()
        {
            // Amount is the total divided by 100 times the percentage; for example, 200000 and 25
            // give 50000. A percentage of 0 leaves Amount as it is, and a change to
            // TotalAppartmentAmount alone recomputes nothing.
            this.WhenAnyValue(x => x.Percentage)
                .Subscribe(_ =>
                {
                    var percentageDouble = (double)Percentage;
                    if (percentageDouble > 0)
                    {
                        Amount = (TotalAppartmentAmount / 100) * (decimal)(percentageDouble);
                    }
                });
            
            this.WhenAnyValue(x => x.Amount)
                .Subscribe(_ =>
                {
                    if (Amount > 0)
                    {
                        // While Percentage is positive, any new positive Amount is recomputed from
                        // the percentage, so a typed amount does not stick; with Percentage at 0,
                        // the typed amount is kept.
                        if (Percentage > 0)
                        {
                            var percentage = (double)Percentage;
                            Amount = (TotalAppartmentAmount / 100) * (decimal)percentage;
                        }
                        else
                        {
                            Amount = Amount;
                        }
                    }
                });
            
            this.WhenAnyValue(x => x.PaymentDate)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    PaymentDate = PaymentDate;
                });
        }
    }
}
