/*
 * Describes one payment schedule line for an apartment. It carries the payment date, amount,
 * percentage, paid state and client, plus a caption for a button.
 */
using cytaVex.Projects;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Cashiers.Dtos
{
    public class GetScheduleAmountDto
    {
        public Guid Id { get; set; }
        public bool IsBased { get; set; }
        public Guid? PaymentCloneId { get; set; }
        public Guid? ProjectId { get; set; }
        public Guid? AppartmentId { get; set; }
        public double TotalAppartmentAmount { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal? Amount { get; set; }
        /// <summary>
        /// Range validation keeps Percentage between 0 and 100 inclusive; for example, 101 fails
        /// validation.
        /// </summary>
        [Required]
        [Range(0, 100)]
        public int Percentage { get; set; }
        public bool? IsPaid { get; set; }
        public string ButtonContent { get; set; }
        public Guid? ClientId { get; set; }
    }
}
