using CytaVex.Cashiers.Dtos;

namespace CytaVex.Cashiers;

/// <summary>Encaissements au guichet.</summary>
public interface ICounterPaymentService
{
    /// <summary>Enregistre un encaissement au guichet.</summary>
    Task<GetCashierDto> CollectAsync(CreateCashierDto input);

    /// <summary>Rectifie un encaissement au guichet.</summary>
    Task RecollectAsync(EditCashierDto input);
}
