using System;
using System.Threading.Tasks;
using CytaVex.Cashiers.Dtos;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.ScheduleAppartments.Dtos;

namespace CytaVex.Projects;

/// <summary>Validation de vente en UNE transaction bout-en-bout : mise à jour du lot +
/// aiguillage GPIC + attente de livraison + enregistrement de l'encaissement (cashier) — et
/// pour un appartement l'échéancier de règlement — le tout sous le même <see cref="Guid"/>
/// <c>CorrelationId</c>. Sans ce point d'entrée l'UI enchaînait 2-3 appels HTTP distincts
/// sans atomicité ; si l'un tombait en panne (ex. <c>SaveChanges</c> du relevé casse
/// sur l'incrémenteur de numéros) on se retrouvait avec un lot marqué vendu mais aucun
/// encaissement ni échéancier.</summary>
public interface ISaleConfirmationService
{
    /// <param name="unit">Le lot tel que saisi dans l'éditeur (déjà validé à la base de
    /// ses propres champs : boutons, chips, combobox). Son <c>SaleType</c> aiguille le
    /// pipeline : neuf → <c>Clients.Sales</c>, revente →
    /// <c>Clients.ResaleClient</c> (porteur d'un MANDAT NUMÉRIQUE), promesse (en
    /// cours de construction) → <c>Clients.PromiseClient</c>.</param>
    /// <param name="settlement">Relevé de compte d'acquéreur — requis par le pipeline
    /// neuf parce que porteur d'un flux d'échéances réel ; ignoré par la revente
    /// (simple relevé vendeur mis à jour par l'opération).</param>
    Task ConfirmApartmentAsync(EditApartmentDto unit, ScheduleApartmentDto settlement, Guid projectId);

    /// <summary>Pipeline commerce/bureau : neuf → <c>SalesService.SaveLocalSaleAsync</c>,
    /// revente → <c>ResaleClient.CarryOperationAsync</c> (carryType 30/31).</summary>
    Task ConfirmPremiseAsync(EditPremiseDto unit, CreateCashierDto payment);

    /// <summary>Pipeline parking : même aiguillage que <see cref="ConfirmPremiseAsync"/>,
    /// carryType 34/35.</summary>
    Task ConfirmParkingAsync(EditParkingDto unit, CreateCashierDto payment);
}
