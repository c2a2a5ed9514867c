/*
 * Checks the chat thread on screen with a provider that gives a fixed answer, behind a gate opened
 * by a test environment. The first test sends five questions in a headless window, then reads the
 * ThreadScroll viewer. The second builds the dashboard widget and the assistant page from the
 * program's services and compares their threads by reference.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Modularity;
using CytaVex.Modules.Ai.ViewModels;
using CytaVex.Modules.Ai.Views;

namespace CytaVex.Ai.Tests;

/// <summary>The conversation on screen: it follows its newest answer, and the dashboard's compact chat is the page's.</summary>
public class AssistantThreadTests
{
    [AvaloniaFact]
    public async Task The_thread_scrolls_to_its_newest_answer()
    {
        await SignedIn.MasterAsync();
        var gate = new AiGate(new TestEnvironment());
        // Twelve lines per answer, given five times, make more text than the 500-pixel-high window
        // can show, and the first assertion checks that.
        var answer = string.Join("\n", Enumerable.Range(1, 12).Select(line => $"Ligne {line} de la réponse."));
        var thread = new ChatThreadViewModel(new AiConversationEngine(new AiClient(new Provider(answer), gate), null,
            () => AiSharingLevel.Default, new AiToolbox(_ => true)), gate: gate);
        var window = new Window { Width = 700, Height = 500, Content = new ChatThreadView { DataContext = thread } };
        window.Show();

        for (var question = 1; question <= 5; question++)
        {
            thread.Question = $"Question {question}";
            await thread.SendCommand.Execute();
            // Runs the queued layout work so each answer is measured and scrolled to before the
            // next question is sent.
            Dispatcher.UIThread.RunJobs();
        }
        var scroll = window.GetVisualDescendants().OfType<ScrollViewer>().Single(viewer => viewer.Name == "ThreadScroll");
        window.Close();

        Assert.True(scroll.Extent.Height > scroll.Viewport.Height);
        // At the bottom the offset equals extent minus viewport, compared to one decimal place: an
        // extent of 1,200 with a viewport of 460 needs an offset of 740.
        Assert.Equal(scroll.Extent.Height - scroll.Viewport.Height, scroll.Offset.Y, 1);
    }

    [AvaloniaFact]
    public async Task The_dashboard_widget_shows_the_conversation_of_the_assistant_page()
    {
        var master = await SignedIn.MasterAsync();

        // As the dashboard builds its widgets, from the program's services.
        var widget = ApplicationServiceProvider.CreateInstance<AiChatWidgetViewModel>();

        Assert.Same(ChatThreadViewModel.Current, widget.Thread);
        Assert.Same(widget.Thread, ApplicationServiceProvider.CreateInstance<AiChatPageViewModel>(master).Thread);
    }
}
