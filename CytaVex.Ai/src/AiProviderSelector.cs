// IA sans héritage : il y a DEUX fournisseurs (proxy ET direct) aux mêmes jeux
// de méthodes, sans qu'aucun n'hérite de l'autre. Cohérence sans héritage : ce
// routeur ORNE les deux et choisit DYNAMIQUEMENT — clé BYOK fournie ⇒ direct (le plafond proxy ne
// s'applique pas, le coût est porté par la clé fournie) ; sinon ⇒ proxy (taxe + quota). La clé = le
// choix. Les endpoints par défaut et le proxy sont injectés (forme sécurisée, pas de secret ici).
// Un moteur LOCAL (aiSelection=local), s'il est disponible, l'emporte sur l'un et l'autre : le
// repli hors-ligne, branché sans que rien en remonte (même contrat, autre fournisseur).

using CytaVex.Modularity;

namespace CytaVex.Ai;

/// <summary>
/// Exposes every AI capability behind one object and routes each call to the local engine first,
/// then the direct engine when a key is stored, then the proxy. Capabilities the chosen engine
/// lacks degrade to an empty or unavailable result.
/// </summary>
public sealed class AiProviderSelector : IAiProvider, IAiQuotaSource, IAiKeyValidator,
    IAiStreamingProvider, IAiToolUsingProvider, IAiEmbeddingProvider, IAiToolStreamingProvider
{
    private readonly IAiSecretStore _secrets;
    private readonly Func<IAiProvider> _direct;     // le moteur direct, avec la clé donnée par l'appelant
    private readonly Func<IAiProvider> _proxy;      // le moteur proxy (taxe + quota)
    private readonly Func<IAiProvider> _local;      // le moteur LOCAL — null s'il n'est pas sélectionné
    private readonly Func<string, IAiProvider> _validate;

    /// <summary>
    /// The direct and proxy factories are required. All factories are invoked on each routed call,
    /// so they are expected to be cheap to call repeatedly.
    /// </summary>
    public AiProviderSelector(IAiSecretStore secrets, Func<IAiProvider> direct, Func<IAiProvider> proxy,
        Func<string, IAiProvider>? validateWith = null, Func<IAiProvider>? local = null)
    {
        _secrets = secrets;
        _direct = direct;
        _proxy = proxy;
        // A local factory that returns null means no local engine, so Current falls through to the
        // direct or proxy engine. Each access calls the factory again, so availability is checked
        // on every request rather than fixed at construction.
        _local = local ?? (() => null);
        // Without validateWith, every candidate key is tested against the engine that the direct
        // factory returns.
        _validate = validateWith ?? (_ => direct());
    }

    /// <summary>true = direct — la clé du compte ne sert pas, le coût revient au compte qui l'a fournie.</summary>
    public bool IsBringYourOwnKey => _secrets.ApiKey is not null;

    /// <summary>true = local — le modèle va chercher ses données LOCALEMENT, sans taxe, sans quota ET sans clé.</summary>
    public bool IsLocalEngine => _local() is not null;

    // Le MÊME routage pour l'interrogation et son flux : le local l'emporte s'il est là, sinon le
    // direct (clé fournie), sinon le proxy — un flux pas branché sur le moteur local serait le
    // contourner pour les réponses au fil de l'eau.
    private IAiProvider Current => _local() ?? (IsBringYourOwnKey ? _direct() : _proxy());

    // DisplayName ET les appels suivent le MÊME choix que chaque appel, à l'instant T — sinon une clé
    // retirée en cours de route continuerait d'afficher un affichage du moteur un instant conservé.
    public string DisplayName => Current.DisplayName;

    /// <summary>
    /// Routing is evaluated per call, so a key stored or removed between two calls sends them to
    /// different engines.
    /// </summary>
    public Task<AiAnswer> AskAsync(AiRequest request, CancellationToken cancellationToken = default)
        => Current.AskAsync(request, cancellationToken);

    /// <summary>
    /// TestAsync checks whichever engine is selected now, not a candidate key; ValidateAsync covers
    /// candidate keys.
    /// </summary>
    public Task<AiAnswer> TestAsync(CancellationToken cancellationToken = default)
        => Current.TestAsync(cancellationToken);

    // Le quota est celui de la passerelle (il porte le plafond du compte, pas du jeton), tant
    // qu'aucune clé n'est fournie et qu'aucun moteur local ne sert. Il reste testé, jamais fourni
    // par le client. Le local et le direct n'en ont pas.
    public AiQuota Quota => IsLocalEngine || IsBringYourOwnKey
        ? AiQuota.Unlimited
        : (_proxy() as IAiQuotaSource)?.Quota ?? AiQuota.Unlimited;

    public async IAsyncEnumerable<string> StreamAsync(AiRequest request,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // MÊME routage que l'interrogation classique : local s'il est là, sinon direct (clé fournie),
        // sinon proxy. Sans ça le flux contournerait le local dès qu'une clé est détenue — un bunker
        // qui fuirait ses données à la première réponse au fil de l'eau.
        if (Current is IAiStreamingProvider streaming)
        {
            // The token arrives through EnumeratorCancellation, so a token supplied with
            // WithCancellation also reaches the inner stream.
            await foreach (var part in streaming.StreamAsync(request, cancellationToken)) yield return part;
        }
        // Le moteur sélectionné ne sait pas streamer : le flux reste vide.
    }

    // Les OUTILS passent par le MÊME choix que l'interrogation et le flux : le local l'emporte
    // s'il est là, sinon le direct (clé fournie), sinon le proxy — les données ne fuient pas plus par
    // les outils que par la question (BUNKER strict). Un moteur sélectionné sans outils [le proxy, par
    // construction] ignore le service : la réponse reste servie, rien ne remonte (même contrat).
    public Task<AiToolTurn> ContinueAsync(AiRequest request, IReadOnlyList<IAiTool> tools,
        IReadOnlyList<AiToolExchange> exchanges, CancellationToken cancellationToken = default)
        => Current is IAiToolUsingProvider tooled
            ? tooled.ContinueAsync(request, tools, exchanges, cancellationToken)
            : Task.FromResult(new AiToolTurn(null, null, null, 0, 0, "outils indisponibles"));

    // Les OUTILS EN FLUX : le MÊME routage — local, sinon direct, sinon proxy — ET le même
    // repli : un moteur qui ne sait pas diffuser les tours d'outils le sert, en lieu et place, en
    // UNE réponse sans flux (un bloc unique au tour final). Rien n'est perdu, rien ne contourne.
    public async IAsyncEnumerable<AiToolChunk> ContinueStreamAsync(AiRequest request, IReadOnlyList<IAiTool> tools,
        IReadOnlyList<AiToolExchange> exchanges,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The type check evaluates Current once, and the enumeration below keeps that same
        // instance even if the key or local engine changes mid-stream.
        if (Current is IAiToolStreamingProvider streaming)
        {
            await foreach (var chunk in streaming.ContinueStreamAsync(request, tools, exchanges, cancellationToken))
                yield return chunk;
            // Stops here so that the non-streaming fallback below never runs a second tool turn
            // after a streamed one.
            yield break;
        }
        // The fallback goes through ContinueAsync, which reads Current again. If that engine has
        // no tools either, the turn comes back with the "outils indisponibles" reason instead of
        // throwing.
        var turn = await ContinueAsync(request, tools, exchanges, cancellationToken);
        // There is no partial text, only the whole turn, so the caller receives exactly one chunk
        // carrying the final result.
        yield return new AiToolChunk(null, turn);
    }

    // Les plongements passent par le MÊME choix — local d'abord, puis direct, puis proxy —
    // pour que la question, les documents ET les vecteurs restent sur place en mode bunker.
    // Un moteur sélectionné sans plongements [le proxy, par construction] ⇒ indisponible : le
    // pendant des outils et du flux (repli, jamais refus ni contournement).
    public Task<AiEmbeddings> EmbedAsync(IReadOnlyList<string> texts, CancellationToken cancellationToken = default)
        => Current is IAiEmbeddingProvider embedding
            ? embedding.EmbedAsync(texts, cancellationToken)
            : Task.FromResult(AiEmbeddings.Unavailable("plongements indisponibles sans moteur local"));

    // Validation d'une clé candidate : jamais mise en cache, jamais conservée — la clé ET sa réponse
    // sont testées telles quelles, puis le résultat remonte.
    public Task<AiAnswer> ValidateAsync(string apiKey, CancellationToken cancellationToken = default)
        => _validate(apiKey).TestAsync(cancellationToken);
}
