using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Listings;

/// <summary>Mandat de gestion d'un listing (propriétaire + dates + commission), son acte
/// signé scanné versé au domaine Legal et sa journalisation au Registrar. Le métier est la
/// source de vérité : saisie d'ACTUALISATION sur la piste d'audit, jamais un UPDATE muet ;
/// rien de durable ne part sur un e-mail — uniquement un scan téléchargé.</summary>
public interface IListingMandateAppService
{
    /// <summary>Historique du plus récent au plus ancien — preuve de filiation d'un propriétaire.</summary>
    Task<List<ListingMandateDto>> GetForListingAsync(Guid listingId);

    /// <summary>Mandat EN COURS du listing (dates vivantes, pas de révocation) ; null s'il n'y en a pas.</summary>
    Task<ListingMandateDto> GetCurrentAsync(Guid listingId);

    /// <summary>Crée ou met à jour le mandat (vérifie chevauchement + acte scanné + nom du propriétaire).</summary>
    Task<ListingMandateDto> SaveAsync(SaveListingMandateDto input);

    /// <summary>Résilie le mandat (motif obligatoire, ciblé par Id — le plus sûr) : révoqué +
    /// ended AUJOURD'HUI, historique conservé : ancien propriétaire derrière, actif prochain.</summary>
    Task<ListingMandateDto> TerminateAsync(Guid id, string reason);

    /// <summary>Mandats en COURS arrivant à échéance dans <paramref name="withinDays"/> jours —
    /// matière de la relance (le renvoi du mandat pour RE-signature se déclenche D'ICI, pas au source).</summary>
    Task<List<ListingMandateDto>> GetExpiringAsync(int withinDays = 60);
}
