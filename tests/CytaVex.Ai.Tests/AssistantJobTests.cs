using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Files;
using CytaVex.Modularity;
using CytaVex.Modules.Ai;
using CytaVex.Modules.Ai.Services;
using CytaVex.Modules.Ai.ViewModels;
using CytaVex.Modules.Ai.Views;
using CytaVex.Modules.Settings.ViewModels.Tabs.Ai;
using LocalAiEngine;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Ai.Tests;

/// <summary>
/// The assistant's jobs in the program as its start builds it, signed in as the seeded
/// administrator behind the licence check, with the local engine stand-in switched on in Settings.
/// The licence stand-in refuses, so the program's AI gate says NotLicensed; where a job needs the
/// gate open, the test hands its screen a gate over an environment that is licensed and consented.
/// </summary>
public class AssistantJobTests
{
    static readonly int EnginePort = 48000 + Random.Shared.Next(900);
    static Task _ready;

    [ModuleInitializer]
    internal static void PointAtTheEngine() =>
        Environment.SetEnvironmentVariable("Ai__LocalBaseUrl", $"http://127.0.0.1:{EnginePort}");

    static IServiceProvider Scope() => ShellSession.Services.CreateScope().ServiceProvider;

    static AiGate OpenGate => new(new TestEnvironment());

    /// <summary>Signed in, the engine stand-in started, then switched on with its conversation model in Settings' local engine tab.</summary>
    static async Task<CytaVex.Apps.ViewModels.Home.MasterPageViewModel> ReadyAsync()
    {
        await (_ready ??= Task.Run(async () =>
        {
            await EngineServer.Build($"http://127.0.0.1:{EnginePort}",
                [LocalAiCatalog.DefaultConversationModel, LocalAiCatalog.DefaultVisionModel, LocalAiCatalog.DefaultEmbeddingModel]).StartAsync();
            await ShellSession.StartAsync();
            await Task.Delay(3000);
        }));
        var master = await SignedIn.MasterAsync();
        var tab = new LocalEngineTabViewModel();
        await tab.EnableCommand.Execute();
        await tab.ChooseModelCommand.Execute(tab.ConversationModels.First(row => row.Name == LocalAiCatalog.DefaultConversationModel));
        Assert.True(tab.IsActive, tab.StatusText);
        return master;
    }

    static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 400 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    static byte[] Pdf(string text)
    {
        var builder = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
        var font = builder.AddStandard14Font(UglyToad.PdfPig.Fonts.Standard14Fonts.Standard14Font.Helvetica);
        builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText(text, 12, new UglyToad.PdfPig.Core.PdfPoint(40, 760), font);
        return builder.Build();
    }

    /// <summary>A licensed engine on the program's provider and tools, as the program builds it.</summary>
    static AiConversationEngine OpenEngine(IServiceProvider services)
    {
        var provider = services.GetRequiredService<IAiProvider>();
        return new AiConversationEngine(new AiClient(provider, OpenGate), provider, () => AiSharingLevel.Default, services.GetRequiredService<AiToolbox>());
    }

    // "Index now" fills the embeddings from the semantic cards, and Ctrl+K's meaning search finds the client
    [AvaloniaFact]
    public async Task Indexing_fills_the_embeddings_and_the_search_by_meaning_finds_the_client()
    {
        await ReadyAsync();
        var client = await Scope().GetRequiredService<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Yasmina", LastName = "Haddad", Phone = "0661 23 45 67", Email = "y.haddad@example.dz",
            Address = "3 rue Khemisti", City = "Tlemcen", Country = "Algérie",
        });

        var outcome = await Scope().GetRequiredService<ISemanticIndexer>().RunAsync(null);

        Assert.True(outcome.Succeeded, outcome.Unavailable);
        var store = Scope().GetRequiredService<IAiEmbeddingStore>();
        Assert.Single(await store.HashesAsync("client", client.Id));
        var palette = new SemanticSearchProvider(Scope().GetRequiredService<IAiProvider>(), store, OpenGate,
            ShellSession.Services.GetRequiredService<IEntityUi>(), _ => true);
        var found = await palette.SearchAsync("cliente Yasmina Haddad à Tlemcen");
        Assert.Equal(("Clients", true), (found[0].Category, found[0].Text.StartsWith("Yasmina Haddad")));
    }

    // The page shows the shared conversation; a PDF attached there is stored and read
    [AvaloniaFact]
    public async Task A_pdf_attached_on_the_assistant_page_is_stored_and_read()
    {
        var master = await ReadyAsync();
        Assert.Same(ChatThreadViewModel.Current, ApplicationServiceProvider.CreateInstance<AiChatPageViewModel>(master).Thread);

        var services = Scope();
        var page = new AiChatPageViewModel(master, OpenEngine(services), OpenGate, services.GetRequiredService<IAiChatHistory>(), _ => Task.FromResult(true));
        Assert.True(page.Thread.Attach("bail-B12.pdf", Pdf("Bail de location appartement B12, loyer mensuel 45000 DA")));
        page.Thread.Question = "Que dit ce document ?";
        await page.Thread.SendCommand.Execute();

        var texts = page.Thread.Bubbles.Select(bubble => bubble.Text).ToList();
        Assert.DoesNotContain(texts, text => text.Contains("no document store"));
        Assert.Contains(texts, text => text.Contains("loyer mensuel 45000 DA"));
    }

    // An answer with no proposed action shows no action card
    [AvaloniaFact]
    public async Task An_answer_without_an_action_shows_no_action_card()
    {
        await ReadyAsync();
        var thread = new ChatThreadViewModel(OpenEngine(Scope()), gate: OpenGate);
        var window = new Window { Content = new ChatThreadView { DataContext = thread } };
        window.Show();
        thread.Question = "Bonjour";
        await thread.SendCommand.Execute();
        Dispatcher.UIThread.RunJobs();

        Assert.Contains(thread.Bubbles, bubble => bubble.IsAssistant && bubble.Text.Length > 0);
        Assert.DoesNotContain(window.GetVisualDescendants().OfType<ChatActionCardView>(), card => card.IsEffectivelyVisible);
        window.Close();
    }

    // A thread on screen counts its view (no "answer ready" notice then) and refreshes its suggestions
    [AvaloniaFact]
    public async Task A_thread_shown_on_screen_refreshes_its_suggestions_for_the_open_record()
    {
        await ReadyAsync();
        var toolbox = new AiToolbox(_ => true);
        toolbox.Register(Tool.Of("clients_a_relancer", null, "Yasmina Haddad"),
            new AiToolDomain("clients", "fiches clients", ["client"], ["Quels clients relancer cette semaine ?"]));
        var thread = new ChatThreadViewModel(new AiConversationEngine(new AiClient(new Provider("ok"), OpenGate), null, () => AiSharingLevel.Default, toolbox), gate: OpenGate);
        AiOpenScreen.Instance.Announce("client", Guid.NewGuid());

        var window = new Window { Content = new ChatThreadView { DataContext = thread } };
        window.Show();
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(["Quels clients relancer cette semaine ?"], thread.Suggestions);
        window.Close();
        AiOpenScreen.Instance.Forget();
    }

    // After "New conversation", the conversation just left opens again when clicked
    [AvaloniaFact]
    public async Task The_conversation_left_for_a_new_one_opens_again()
    {
        var master = await ReadyAsync();
        var page = ApplicationServiceProvider.CreateInstance<AiChatPageViewModel>(master);
        await page.NewChatCommand.Execute();
        page.Thread.Question = "Combien de lots libres ?";
        await page.Thread.SendCommand.Execute();
        await Until(() => page.SelectedSession is not null);
        var left = page.SelectedSession;

        await page.NewChatCommand.Execute();
        page.SelectedSession = left;
        await page.PendingLoad;

        Assert.Equal(left.Id, page.Thread.SessionId);
        Assert.NotEmpty(page.Thread.Bubbles);
    }

    // A bad model reply is settled, a document whose bytes cannot be reached failed
    [AvaloniaFact]
    public async Task The_reading_pass_counts_what_happened_to_each_document()
    {
        await ReadyAsync();
        var services = Scope();
        var files = services.GetRequiredService<IFilesService>();
        DocumentReadingPassService Pass() => new(services.GetRequiredService<CytaVex.Domain.IRepository<CytaVex.Files.File, Guid>>(),
            services.GetRequiredService<CytaVex.Domain.IUnitOfWork>(),
            new DocumentReadingService(new AiClient(services.GetRequiredService<IAiProvider>(), OpenGate)), files);
        var before = await Pass().RunAsync(20);

        using var png = new MemoryStream();
        new Avalonia.Media.Imaging.WriteableBitmap(new Avalonia.PixelSize(8, 8), new Avalonia.Vector(96, 96)).Save(png);
        var scan = await files.ArchiveGeneratedAsync("test/" + Guid.NewGuid(), CytaVex.Enums.Module.Company, null, "Photo", "Scan du bail.png", png.ToArray(), "image/png");
        var gone = await files.ArchiveGeneratedAsync("test/" + Guid.NewGuid(), CytaVex.Enums.Module.Company, null, "Photo", "Plan perdu.png", png.ToArray(), "image/png");
        var db = services.GetRequiredService<CytaVex.EntityFrameworkCore.PlatformDbContext>();
        var row = db.Set<CytaVex.Files.File>().Single(file => file.Id == gone.Id);
        row.Content = null;
        db.SaveChanges();

        var outcome = await Pass().RunAsync(20);

        Assert.Equal((0, 1, before.Failed + 1, 0), (outcome.Read, outcome.Settled, outcome.Failed, outcome.Unreachable));
        Assert.Equal("réponse illisible du modèle", (await files.GetFile(scan.Id)).AiReadFailure);
    }

    // A model that answers a bare null for pages it cannot read gives "nothing readable", not an error
    [Fact]
    public async Task A_reading_answered_with_null_has_nothing_readable()
    {
        var reader = new DocumentReadingService(new AiClient(new Provider("null"), OpenGate));

        var reading = await reader.ReadAsync([0x89, 0x50, 0x4E, 0x47], "image/png", "Scan du bail.png", "Photo");

        Assert.Equal("rien de lisible sur les pages", reading.Failure);
    }
}
