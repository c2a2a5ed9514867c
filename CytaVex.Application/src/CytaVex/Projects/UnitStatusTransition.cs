using System.Diagnostics.CodeAnalysis;
using CytaVex.Domain;

namespace CytaVex.Projects;

/// <summary>
/// Garde applicative des transitions de statut d'un lot :
/// le cycle du lot. Un compte immobilier ne
/// reconnaît un bien vendu qu'à sa vente : l'acquéreur y est toujours nommé.
/// Acquéreur sans réservation comprise — so le parcours <c>Available → Sold</c>
/// direct est supporté nativement, sans repasser par <c>Reserved</c>.
/// </summary>
public static class UnitStatusTransition
{
    /// <summary>
    /// Vend ou réserve : il faut un acquéreur, et s'il y a déjà un titulaire des
    /// droits, c'est le même. Un lot laissé libre ne s'encombre pas d'un client.
    /// </summary>
    public static void EnsureCanTake(Status current, Guid? holder, Status next, Guid? taker)
    {
        // Freeing or withdrawing a lot needs no buyer, whoever held it.
        if (next is Status.Available or Status.Unavailable)
        {
            return;
        }

        // From a free lot, taking it needs a real buyer; Guid.Empty counts as missing.
        if (current is Status.Available or Status.Unavailable)
        {
            if (taker is null || taker == Guid.Empty)
            {
                throw new AppException("Un lot ne peut être réservé ou vendu sans acquéreur.");
            }

            return;
        }

        // Already taken and no buyer given: the current holder stays, so the change is let
        // through. With no holder either, a sale is refused, since it would name no buyer; a lot
        // re-saved in its own status passes.
        if (taker is null || taker == Guid.Empty)
        {
            if ((holder is null || holder == Guid.Empty) && next == Status.Sold && current != Status.Sold)
            {
                throw new AppException("Un lot ne peut être réservé ou vendu sans acquéreur.");
            }

            return;
        }

        // A different buyer, or any buyer on a lot with no recorded holder, is refused below.
        if (holder is not null && holder != Guid.Empty && holder == taker)
        {
            return;
        }

        throw new AppException(current == Status.Sold ? "Ce lot est déjà vendu." : "Ce lot est déjà réservé.");
    }
}
