using System;
using System.Threading.Tasks;

namespace CytaVex.Projects;

/// <summary>Tableau de bord de la vélocité commerciale : combien de lots vendus (et encore
/// financés à la maille <b>encaissement</b>, pas la signature), en combien de temps, avec quel
/// CA / marge. Le métier de calcul est porté par un service ; l'écran Vélocité n'est qu'un
/// consommateur (règle « le métier porte seul les règles »).</summary>
public interface ISalesVelocityService
{
    /// <summary>Calcule la vélocité du projet sur lots VENDUS et FINANCÉS uniquement — les lots
    /// historiques consommés en blocage de contrôle (archive de migration) sont écartés, et
    /// <b>tous</b> les types de lot d'un même projet (appartements, commerces, bureaux, parkings)
    /// sont agrégés sous un même seau (clé = <c>ProjectId</c>).</summary>
    Task<SalesVelocityDto> GetAsync(Guid projectId);
}
