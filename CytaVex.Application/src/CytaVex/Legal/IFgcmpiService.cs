using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Legal;

/// <summary>FGCMPI : certificats (7 ans, vérification et alerte d'échéance), contrôle de la
/// validité + pénalité +10 %, et autorisation de déroger (levier hiérarchique signé). Le métier
/// est la source : l'UI ne fait que l'appeler.</summary>
public interface IFgcmpiService
{
    // Certificats
    Task<List<FgcmpiCertificateDto>> GetCertificatesAsync();
    /// <summary>Ajoute/renouvelle un certificat. L'utilisateur VÉRIFIE l'authenticité ; l'échéance
    /// calculée est PRÉSENTÉE pour confirmation (modifiable) — jamais figée sans contrôle.</summary>
    Task<FgcmpiCertificateDto> SaveCertificateAsync(SaveFgcmpiCertificateDto input);
    /// <summary>
    /// Removing a certificate leaves the project without coverage, so CheckAsync and the sale gates
    /// will then report a pending surcharge or refuse the sale.
    /// </summary>
    Task DeleteCertificateAsync(Guid id);

    /// <summary>Contrôle lecture seule d'un appel (source de vérité unique GetDelta) : validité,
    /// pénalité +10 %, jours de retard — ou majoration EN ATTENTE si le certificat manque, est
    /// expiré ou la date hors appel (le calcul de base fait foi, la majoration est actée à l'état).</summary>
    Task<FgcmpiCheckDto> CheckAsync(Guid projectId, DateTime date);

    /// <summary>Autorise l'EXCEPTION : levier HIÉRARCHIQUE — papier signé scanné, motif long et
    /// motivé, PAS un simple clic. Tracé sur la piste d'audit.</summary>
    Task<FgcmpiOverrideDto> AuthorizeAsync(Guid projectId, Guid? apartmentId, string reason);

    /// <summary>Autorisations d'exception actives sur un projet (null = tous) — qui a dérogé,
    /// pour dire autour de soi (transparence).</summary>
    Task<List<FgcmpiOverrideDto>> GetOverridesAsync(Guid? projectId = null);

    /// <summary>Retire une autorisation devenue sans objet — MÉTIER PUR : ne décide JAMAIS à la
    /// place, le chemin d'exécution rejoue <see cref="CheckAsync"/>. Tracé sur la piste d'audit.</summary>
    Task<FgcmpiOverrideDto> RevokeOverrideAsync(Guid overrideId, string reason);

    /// <summary>Porte de VENTE (réservation/contrat/acte) : sans autorisation d'exception, l'appel
    /// est exigé — certificat absent, effondré, expiré ou date hors appel → refus motivé ; ou
    /// apporté en RETARD → la majoration de 10 % est <b>OFFICIALISÉE sur l'appel</b> (réconciliée
    /// en base) AVANT d'encaisser : le calcul de caisse la trouve (TotalDue) sans double comptage.
    /// Un certificat par PROJET — une dérogation du projet couvre tous ses lots, une du lot
    /// seulement celui-ci.</summary>
    Task EnsureSaleAllowedAsync(Guid apartmentId);

    /// <summary>Porte de VENTE au niveau BIEN (projet) — la validité FGCMPI est un attribut du
    /// PROGRAMME, vérifiée à l'AMORÇAGE de la réservation. Le projet vient du listing
    /// (parking/commerce) ou d'un lot sous-jacent (bien), <paramref name="unitId"/> l'unité
    /// concrète de la pièce vendue ; aucune unité = projet entier.</summary>
    Task EnsureSaleAllowedForProjectAsync(Guid projectId, Guid? unitId = null);
}
