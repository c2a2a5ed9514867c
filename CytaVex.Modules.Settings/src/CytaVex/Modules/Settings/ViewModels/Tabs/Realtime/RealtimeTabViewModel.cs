/*
 * Shows the realtime relay's state in a settings tab: connection status, endpoint, number of
 * connected clients, and each connected user with the translated title of the page they are on.
 * The bus is taken from RealtimeBusAccess.Current once, at construction. When a bus exists, its
 * connection and presence events each rerun Read, as do the refresh command and the lazy load.
 * Read rebuilds the whole snapshot every time, or fills placeholders when there is no bus. Dispose
 * detaches the two handlers stored in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Realtime;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Realtime;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Realtime;

/// <summary>Tab "Echtzeit": connection state plus everyone on the relay right now.</summary>
public class RealtimeTabViewModel : LazyLoadedViewModelBase, IDisposable {
    private readonly IRealtimeBus? _bus;
    /// <summary>
    /// The handlers are kept so Dispose can remove the same delegate instances; both stay null when
    /// there is no bus.
    /// </summary>
    private readonly EventHandler? _connectionChanged;
    private readonly EventHandler<IReadOnlyList<PresenceEntry>>? _presenceChanged;

    public RealtimeTabViewModel() {
        StateText = string.Empty;
        AddressText = "—";
        ConnectedCountText = "—";
        People = [];
        _bus = RealtimeBusAccess.Current;

        RefreshCommand = ReactiveCommand.Create(Read);
        if (_bus is { }) {
            var bus = _bus;
            _connectionChanged = (_, _) => Read();
            _presenceChanged = (_, _) => Read();
            bus.ConnectionChanged += _connectionChanged;
            bus.PresenceChanged += _presenceChanged;
        }

        BeginLoading();
    }

    protected override Task OnLoadAsync() {
        Read();
        return Task.CompletedTask;
    }

    [Reactive] public string StateText { get; set; }

    [Reactive] public bool IsConnected { get; set; }

    [Reactive] public string AddressText { get; set; }

    [Reactive] public string ConnectedCountText { get; set; }

    [Reactive] public System.Collections.ObjectModel.ObservableCollection<ConnectedPerson> People { get; set; }

    public bool HasPeople => People.Count > 0;

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RefreshCommand { get; }

    /// <summary>Snapshot of the bus: this connection, the roster and what each client shows.</summary>
    private void Read() {
        var l = LanguageLocalizer.Instance;
        if (_bus is null) {
            IsConnected = false;
            StateText = l["RealtimeStateOff"];
            AddressText = "—";
            ConnectedCountText = "—";
            People = [];
        } else {
            IsConnected = _bus.IsConnected;
            StateText = l[IsConnected ? "RealtimeStateConnected" : "RealtimeStateUnreachable"];
            AddressText = _bus.Endpoint?.ToString() ?? "—";
            var roster = _bus.Roster;
            // The count is hidden while disconnected, but the roster is still mapped into People.
            ConnectedCountText = IsConnected ? roster.Count.ToString() : "—";
            // People is replaced by a new collection, not edited in place.
            People = [.. roster.Select(p => new ConnectedPerson(p.UserName, PageLabel(p.Screen, l)))];
        }

        // HasPeople is derived from People and has no notification of its own, so it is raised by
        // hand after every snapshot.
        this.RaisePropertyChanged(nameof(HasPeople));
    }

    /// <summary>The translated page title the user is on (its menu contribution), or "—" elsewhere.</summary>
    private static string PageLabel(string screenKey, LanguageLocalizer l) {
        // A screen key without a page part yields "—".
        var page = ScreenKey.PageOf(screenKey);
        if (string.IsNullOrEmpty(page)) {
            return "—";
        }

        var catalog = ApplicationServiceProvider.ResolveService<Modularity.ModuleCatalog>();
        if (catalog is null) {
            return "—";
        }
        // A page without a contribution of its own falls back to the contribution of its alias.
        var menu = catalog.MenuContributions.FirstOrDefault(
            c => c.PageViewModelType.Name == page);
        // Resolution order: first a contribution whose page type's simple name equals the page,
        // then an alias whose key type has that name, mapped to its target's contribution;
        // otherwise "—".
        if (menu is null) {
            var alias = catalog.PageAliases.FirstOrDefault(pair => pair.Key.Name == page);
            if (alias.Value is { } target) {
                menu = catalog.MenuContributions.FirstOrDefault(c => c.PageViewModelType == target);
            }
        }
        // The contribution's Text is a localizer key, not display text.
        return menu is { } ? l[menu.Text] : "—";
    }

    public void Dispose() {
        if (_bus is null) {
            return;
        }

        if (_connectionChanged is { }) {
            _bus.ConnectionChanged -= _connectionChanged;
        }

        if (_presenceChanged is { }) {
            _bus.PresenceChanged -= _presenceChanged;
        }
    }
}
