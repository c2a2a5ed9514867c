/*
 * Carries a named cash payment with its own id and a client id.
 */
using System;


namespace CytaVex.Cashiers.Dtos;

public class InputCashPaymentDto
{
    public string PaymentName { get; set; }

    public Guid Id { get; set; }

    public Guid ClientId { get; set; }
}
