/*
 * View models for the assistant page and its dashboard widget, both showing a conversation thread
 * and reporting availability from the gate's IsSurfaceVisible, falling back to AiRuntime.Gate. The
 * page also lists stored conversations as rows, and each row sends its delete back to the page.
 * The page keeps the selection and the thread in step: picking a row loads that session, and every
 * change of the thread rebuilds the list and selects the thread's session again. The _opening flag
 * keeps that reselection from starting a load.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Ai;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace CytaVex.Modules.Ai.ViewModels;

/// <summary>
/// A past conversation shown in the sidebar: its title, when it was recorded and a delete action.
/// </summary>
public sealed class ChatSessionRow : ViewModelBase
{
    public ChatSessionRow(AiChatPageViewModel owner, ChatSessionDto dto)
    {
        Id = dto.Id;
        Title = dto.Title;

        // MomentUtc is turned into local time and written as day/month/year with a 24-hour clock,
        // in the localizer's culture.
        MomentText = dto.MomentUtc.ToLocalTime().ToString("dd/MM/yyyy HH:mm", LanguageLocalizer.Instance.Culture);

        // The owner asks for confirmation, deletes, and then rebuilds the list.
        DeleteCommand = ReactiveCommand.CreateFromTask(() => owner.DeleteAsync(dto));
    }

    public Guid Id { get; }

    public string Title { get; }

    public string MomentText { get; }

    public ReactiveCommand<Unit, Unit> DeleteCommand { get; }
}

public class AiChatPageViewModel : ViewModelBase, IRoutableViewModel
{
    /// <summary>The latest pending load of the history or of a conversation.</summary>
    public Task PendingLoad { get; private set; } = Task.CompletedTask;

    public ObservableCollection<ChatSessionRow> Sessions { get; } = [];

    public AiChatPageViewModel(
        IScreen hostScreen,
        AiConversationEngine engine = null,
        AiGate gate = null,
        IAiChatHistory history = null,
        Func<string, Task<bool>> confirmDelete = null)
    {
        HostScreen = hostScreen;

        _history = history;
        _gate = gate;
        // Only when no service at all is passed is the history taken from AiRuntime. If any
        // service is passed and history is null, History stays null and RefreshAsync and
        // DeleteAsync do nothing.
        _resolveLazily = engine is null && gate is null && history is null;

        // By default, a modal confirmation window is shown over the main window.
        _confirmDelete = confirmDelete ?? ConfirmWithWindowAsync;

        // The program's page (menu, Ctrl+J) shows the shared ChatThreadViewModel.Current, which finds
        // its services itself; a caller that brings its own confirmation gets a thread of its own on
        // the given services and the document store.
        Thread = confirmDelete is null
            ? ChatThreadViewModel.Current
            : new ChatThreadViewModel(engine, history, AiRuntime.Files(), gate);
        // This comes after Thread is assigned, because it also refreshes the thread.
        RefreshAvailability();

        // The conversation left is unselected, so that clicking it opens it again.
        NewChatCommand = ReactiveCommand.Create(() => { Thread.Reset(); SelectedSession = null; });
        // This is not awaited. Each change of the thread reloads the session list.
        Thread.Changed += () => _ = RefreshAsync();

        this.WhenAnyValue(x => x.SelectedSession).Subscribe(row =>
        {
            // A load is skipped for a cleared selection, for a reselection made inside
            // RefreshAsync, and for the session already open, so reselecting never reloads the
            // thread.
            if (row is not null && !_opening && row.Id != Thread.SessionId)
                PendingLoad = Thread.LoadAsync(row.Id);
        });

        // The first history load is kept in PendingLoad so it can be awaited.
        PendingLoad = RefreshAsync();
    }

    public string UrlPathSegment => "assistant";

    public IScreen HostScreen { get; }

    public ChatThreadViewModel Thread { get; }

    [Reactive]
    public bool IsAvailable { get; private set; }

    /// <summary>
    /// The resolved history is cached after the first successful lookup.
    /// </summary>
    private IAiChatHistory History => _history ??= _resolveLazily ? AiRuntime.History() : null;

    public void RefreshAvailability()
    {
        var gate = _gate ?? AiRuntime.Gate;
        // A missing gate counts as unavailable.
        IsAvailable = gate is not null && gate.IsSurfaceVisible;
        Thread.RefreshAvailability();
    }

    [Reactive]
    public bool HasSessions { get; private set; }

    [Reactive]
    public ChatSessionRow SelectedSession { get; set; }

    public ReactiveCommand<Unit, Unit> NewChatCommand { get; }

    public async Task RefreshAsync()
    {
        if (History is null) return;

        var sessions = await History.SessionsAsync();
        // The rows are rebuilt as new objects, so the old selection no longer matches and is set
        // again below.
        Sessions.Clear();
        foreach (var dto in sessions) Sessions.Add(new ChatSessionRow(this, dto));
        HasSessions = Sessions.Count > 0;

        _opening = true;
        // The selection is null when the open session is not in the list, for example after a
        // reset.
        SelectedSession = Sessions.FirstOrDefault(row => row.Id == Thread.SessionId);
        _opening = false;
    }

    internal async Task DeleteAsync(ChatSessionDto session)
    {
        if (History is null) return;
        // The session title fills the localized message. If the user declines, nothing is deleted.
        if (!await _confirmDelete(string.Format(LanguageLocalizer.Instance["AiChatDeleteConfirmFormat"], session.Title)))
            return;

        await History.DeleteAsync(session.Id);
        // Resetting keeps the thread from staying on a session that no longer exists.
        if (Thread.SessionId == session.Id) Thread.Reset();
        await RefreshAsync();
    }

    private static async Task<bool> ConfirmWithWindowAsync(string message)
    {
        // Without a desktop main window, the answer is false and the deletion does not happen.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop
            || desktop.MainWindow is null)
            return false;

        var confirmed = false;
        // Only the confirm callback sets the flag. Cancelling or closing the window leaves it
        // false.
        var viewModel = new ConfirmationViewModel(
            () => { confirmed = true; return Task.CompletedTask; },
            message,
            default,
            null,
            () => Task.CompletedTask,
            null);

        var window = new ConfirmationWindow { DataContext = viewModel };
        await window.ShowDialog(desktop.MainWindow);

        return confirmed;
    }

    /// <summary>
    /// This is true only while RefreshAsync sets the selection itself.
    /// </summary>
    private bool _opening;
    private readonly bool _resolveLazily;
    private readonly AiGate _gate;
    private readonly Func<string, Task<bool>> _confirmDelete;
    private IAiChatHistory _history;
}

public class AiChatWidgetViewModel : ViewModelBase, CytaVex.Apps.MVVM.ViewModels.Interfaces.IConditionalWidget
{
    /// <summary>
    /// With no gate passed, AiRuntime.Gate is read again on every refresh.
    /// </summary>
    public AiChatWidgetViewModel(AiGate gate = null)
    {
        _gate = gate;

        // The dashboard's compact chat is the shared conversation, with its file store, as the
        // menu page shows it.
        Thread = ChatThreadViewModel.Current;
        // Opens the full assistant page, which shares the widget's thread.
        EnlargeCommand = ReactiveCommand.CreateFromTask(() => PageNavigationService.Instance.OpenPageAsync(typeof(AiChatPageViewModel)));
        RefreshAvailability();
    }

    public ChatThreadViewModel Thread { get; }

    [Reactive]
    public bool IsAvailable { get; private set; }

    public void RefreshAvailability()
    {
        var gate = _gate ?? AiRuntime.Gate;
        IsAvailable = gate is not null && gate.IsSurfaceVisible;
        Thread.RefreshAvailability();
    }

    public ReactiveCommand<Unit, Unit> EnlargeCommand { get; }

    private readonly AiGate _gate;
}
