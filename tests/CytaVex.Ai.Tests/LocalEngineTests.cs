/*
 * Runs the real LocalAiProvider against an in-process engine hosted by EngineFixture, covering
 * HTTP round trips for chat, streaming, image attachments, model checks, embeddings and tool use.
 * The fixture is shared by the class and started once. Each test builds fresh providers and
 * clients that read the fixture's BaseUrl. The engine's answers repeat parts of the request, which
 * is why tests can assert on the returned text.
 */
using CytaVex.Modularity;
using LocalAiEngine;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Ai.Tests;

/// <summary>The local engine stand-in, started once on a free localhost port.</summary>
public sealed class EngineFixture : IAsyncLifetime
{
    WebApplication _engine;

    public string BaseUrl { get; private set; }

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS choose a free port. The engine is given only the three default
        // models, so any other model name is unknown to it.
        _engine = EngineServer.Build("http://127.0.0.1:0", [LocalAiCatalog.DefaultConversationModel, LocalAiCatalog.DefaultVisionModel, LocalAiCatalog.DefaultEmbeddingModel]);
        await _engine.StartAsync();
        // The actual address is read back after StartAsync, because only then does the server know
        // which port it was bound to.
        BaseUrl = _engine.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    }

    public async Task DisposeAsync() => await _engine.DisposeAsync();
}

/// <summary>The local provider's round trip: chat, stream, pictures, embeddings, model list, tools.</summary>
public class LocalEngineTests(EngineFixture engine) : IClassFixture<EngineFixture>
{
    /// <summary>
    /// One HttpClient shared by every test in the class.
    /// </summary>
    static readonly HttpClient Http = new();

    /// <summary>
    /// The settings delegate points the provider at the running engine with the default embedding
    /// and vision models; only the conversation model varies.
    /// </summary>
    LocalAiProvider Provider(string model = LocalAiCatalog.DefaultConversationModel)
        => new(Http, () => new LocalAiSettings(engine.BaseUrl, model, LocalAiCatalog.DefaultEmbeddingModel, LocalAiCatalog.DefaultVisionModel));

    /// <summary>Joined as the program joins it: the selector routes to the local engine first.</summary>
    AiClient Client() => new(new AiProviderSelector(new NoKey(), () => null, () => null, null, () => Provider()),
        new AiGate(new TestEnvironment()));

    /// <summary>
    /// Holds no API key and ignores saves, so no stored key can take part in provider selection.
    /// </summary>
    sealed class NoKey : IAiSecretStore
    {
        public string ApiKey => null;
        public void Save(string apiKey) { }
        public void Clear() { }
    }

    [Fact]
    public async Task A_question_comes_back_answered_whole_or_streamed()
    {
        var request = new AiRequest("assistant conversationnel", new Dictionary<string, string>
        {
            ["consigne"] = "Réponds bref.",
            ["question"] = "combien de lots libres ?",
        });

        var answer = await Client().AskAsync(request);
        // A second client streams the same request; joining the parts must reproduce the whole
        // answer exactly.
        var streamed = string.Concat(await Client().StreamAsync(request).ToListAsync());

        Assert.True(answer.Succeeded);
        Assert.Contains("question : combien de lots libres ?", answer.Text);
        // The question is echoed back as "question : …", while the "consigne" instruction is not.
        Assert.DoesNotContain("Réponds bref", answer.Text);
        Assert.True(answer.InputTokens > 0 && answer.OutputTokens > 0);
        Assert.Equal(answer.Text, streamed);
    }

    [Fact]
    public async Task A_picture_goes_to_the_vision_model()
    {
        // Seven bytes: the vision model's answer reports the size, hence the expected "7 octets".
        var picture = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

        var answer = await Provider().AskAsync(new AiRequest("lecture", new Dictionary<string, string>(),
            Attachments: [AiAttachment.FromBytes("image/png", picture)]));

        Assert.Equal(LocalAiCatalog.DefaultVisionModel, answer.Model);
        Assert.Contains("7 octets", answer.Text);
    }

    [Fact]
    public async Task The_model_list_tells_whether_the_chosen_model_is_held()
    {
        Assert.True((await Provider().TestAsync()).Succeeded);
        // A model the engine was not given fails the test call, with its name in the failure text,
        // and asking with it fails too.
        Assert.Contains("qwen3:14b", (await Provider("qwen3:14b").TestAsync()).Failure);
        Assert.False((await Provider("qwen3:14b").AskAsync(new AiRequest("x", new Dictionary<string, string>()))).Succeeded);
    }

    [Fact]
    public async Task Embeddings_give_one_unit_vector_per_text_closer_for_closer_wording()
    {
        // The first two texts differ by one word; the third is unrelated.
        var embeddings = await Provider().EmbedAsync(["fuite d'eau appartement A2", "fuite d'eau appart A2", "facture béton"]);

        Assert.True(embeddings.Succeeded);
        Assert.Equal(3, embeddings.Vectors.Count);
        // A plain dot product equals the cosine only for unit vectors, which the self-product of 1
        // (to 3 places) checks.
        static double Cosine(float[] a, float[] b) => a.Zip(b, (x, y) => (double)x * y).Sum();
        Assert.Equal(1, Cosine(embeddings.Vectors[0], embeddings.Vectors[0]), 3);
        Assert.True(Cosine(embeddings.Vectors[0], embeddings.Vectors[1]) > Cosine(embeddings.Vectors[0], embeddings.Vectors[2]));
    }

    [Fact]
    public async Task The_conversation_is_offered_and_calls_only_permitted_tools_and_answers_from_their_rows()
    {
        // The user lacks Paie.Voir, so salaires is registered but must never run.
        var toolbox = new AiToolbox(permission => permission != "Paie.Voir");
        toolbox.Register(Tool.Of("echeances", "Achats.Voir", "F-1 · 1000 DA"), new AiToolDomain("achats", "échéances"));
        toolbox.Register(Tool.Of("salaires", "Paie.Voir", "secret"));
        var conversation = new AiConversationEngine(Client(), null, () => AiSharingLevel.Default, toolbox);
        var steps = new List<AiStep>();
        conversation.Progressed += shown => steps.AddRange(shown);

        // The wording names the tools and the domain the engine is to call, so the test sets the
        // sequence: salaires, then opening achats, then echeances.
        var answer = await conversation.AskAsync("salaires puis ouvrir_domaine achats\nechéances ? echeances du mois");

        Assert.Contains("echeances → F-1 · 1000 DA (source echeances)", answer.Text);
        Assert.DoesNotContain("salaires →", answer.Text);
        Assert.Equal(["source echeances"], answer.Sources);
        // Progressed reports the steps as they happen, and at least one of them is a finished
        // domain step from opening achats.
        Assert.Contains(steps, step => step is { Kind: AiStepKind.Domain, IsDone: true });
        Assert.False(answer.WithoutTools);
        // IsGenerating is back to false once AskAsync has returned.
        Assert.False(conversation.IsGenerating);
    }

    [Fact]
    public async Task A_proposed_action_ends_the_turn_unrun_and_a_question_back_is_kept_for_the_next()
    {
        var ran = false;
        var toolbox = new AiToolbox(_ => true);
        toolbox.Register(new DelegateAiTool("proposer_paiement", "propose", "je prépare", null, (arguments, _) =>
            Task.FromResult(arguments["parametres"].Length == 0
                ? AiToolResult.NeedsPrecision("Quel fournisseur ?")
                : new AiToolResult(["Payer " + arguments["parametres"]], false, string.Empty)
                {
                    Action = new AiPendingAction("Payer", AiActionTarget.Completes("Achats"), () => { ran = true; return Task.FromResult("payé"); }),
                })));
        AiRequest Ask(string question) => new("assistant", new Dictionary<string, string> { ["question"] = question });

        var asked = await Client().AskWithToolsAsync(Ask("proposer_paiement"), toolbox, default);
        // The second turn passes the first turn's PendingPrecision, so the same tool is called
        // again, this time with a supplier in "parametres".
        var proposed = await Client().AskWithToolsAsync(Ask("proposer_paiement Cosider"), toolbox, default, pending: asked.PendingPrecision);

        Assert.Equal("Quel fournisseur ?", asked.Text);
        Assert.Equal("proposer_paiement", asked.PendingPrecision.Call.Name);
        Assert.Equal("Payer Cosider", proposed.Text);
        Assert.Equal("proposer_paiement", proposed.PendingCall.Name);
        Assert.NotNull(proposed.PendingAction);
        // The action comes back as pending and is not run within the turn.
        Assert.False(ran);
    }
}
