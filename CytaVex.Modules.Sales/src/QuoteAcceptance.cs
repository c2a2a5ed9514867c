using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Premises;
using CytaVex.Sales;

namespace CytaVex.Modules.Sales;

/// <summary>
/// "Accepted by the client": the sent quote is accepted, then its unit is reserved for the
/// client at the negotiated price and the other open quotes on it expire. A refused acceptance
/// leaves everything as it was; a reservation that fails after the acceptance is reported as an
/// error beside the accepted outcome.
/// </summary>
public static class QuoteAcceptance
{
    public static async Task<QuoteAcceptanceOutcome> AcceptAsync(
        QuoteDto quote,
        IQuoteAppService quotes,
        IApartmentAppService apartments,
        IPremiseAppService premises,
        IParkingAppService parkings)
    {
        try
        {
            await quotes.AcceptAsync(quote.Id);
        }
        catch (Exception ex)
        {
            return new QuoteAcceptanceOutcome(false, Error: LanguageLocalizer.Instance[ex.Message]);
        }

        try
        {
            switch (quote.PropertyKind)
            {
                case PropertyKind.Apartment:
                    await apartments.UpdateApartmentStatusAsync(quote.PropertyId, quote.ClientId, default(PaymentType), Status.Reserved, quote.ProposedPrice);
                    break;
                case PropertyKind.Premise:
                    await premises.UpdatePremiseStatusAsync(quote.PropertyId, quote.ClientId, default(PaymentType), Status.Reserved, quote.ProposedPrice);
                    break;
                case PropertyKind.Parking:
                    await parkings.UpdateParkingStatusAsync(quote.PropertyId, quote.ClientId, default(PaymentType), Status.Reserved, quote.ProposedPrice);
                    break;
                default:
                    // A listing is reserved by the acceptance itself.
                    return new QuoteAcceptanceOutcome(true, LanguageLocalizer.Instance["QuoteAcceptedInfo"]);
            }

            await quotes.ExpireForReservedPropertyAsync(quote.PropertyKind, quote.PropertyId, quote.Id);
            return new QuoteAcceptanceOutcome(true, LanguageLocalizer.Instance["QuoteAcceptedInfo"]);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Réservation du bien du devis {Number}", quote.Number);
            return new QuoteAcceptanceOutcome(true, Error: LanguageLocalizer.Instance[ex.Message]);
        }
    }
}
