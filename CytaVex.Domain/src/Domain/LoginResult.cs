using System.Security.Claims;
using CytaVex.Authorization.Users;

namespace CytaVex.Domain;

/// <summary>
/// Résultat de la procédure de connexion : statut, utilisateur et
/// principal (si succès), ou raison de l'échec.
/// </summary>
public record LoginResult(
    LoginStatus Status,
    User? User = null,
    ClaimsIdentity? Identity = null,
    string? ErrorMessage = null
);
