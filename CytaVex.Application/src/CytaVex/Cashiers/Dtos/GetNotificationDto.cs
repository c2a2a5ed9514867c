/*
 * Flattens an upcoming scheduled apartment payment into the client name, amount, apartment name
 * and date shown in a notification.
 */
using System;
using cytaVex.Projects;
namespace cytaVex.Cashiers.Dtos
{
    public class GetNotificationDto
    {
        public string ClientName { get; set; }
        public decimal? Amount { get; set; }
        public string AppartmentName { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// Reads the Client and Apartment navigation properties, so both must be loaded, or a
        /// NullReferenceException follows.
        /// </summary>
        public static GetNotificationDto ToGetNotificationDto(ScheduleApartment upcomingPayment) { 
            return new GetNotificationDto()
            {
                ClientName = upcomingPayment.Client.FullName,
                Amount = upcomingPayment.Amount,
                AppartmentName = upcomingPayment.Apartment.Name,
                Date = upcomingPayment.PaymentDate
            };
        }
    }
}
