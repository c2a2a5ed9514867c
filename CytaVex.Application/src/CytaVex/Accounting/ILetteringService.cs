namespace CytaVex.Accounting;

/// <summary>Lettrage des comptes tiers client et fournisseur.</summary>
public interface ILetteringService
{
    /// <summary>Comptes tiers du plan — sélecteur de l'UI.</summary>
    Task<List<ThirdPartyAccountDto>> GetThirdPartyAccountsAsync();

    /// <summary>Lignes d'un compte tiers (lettrées incluses au choix).</summary>
    Task<List<LetterableLineDto>> GetLinesAsync(Guid accountId, bool includeLettered);

    /// <summary>Lettre les lignes données et renvoie le code de lettrage.</summary>
    Task<string> LetterAsync(IReadOnlyCollection<Guid> lineIds);

    /// <summary>Supprime le lettrage <paramref name="letterCode"/> sur ce compte.</summary>
    Task<int> UnletterAsync(Guid accountId, string letterCode);
}
