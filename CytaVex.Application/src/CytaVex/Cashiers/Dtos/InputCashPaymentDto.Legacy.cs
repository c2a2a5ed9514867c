/*
 * Carries a payment name, an id and a client id, and is the input to GetPaymentByInputAsync.
 */
using Abp.Application.Services.Dto;
using System;

namespace cytaVex.Cashiers.Dtos
{
    public class InputCashPaymentDto
    {
        public string PaymentName { get; set; }
        public Guid Id { get; set; }
        public Guid ClientId { get; set; }
    }

}
