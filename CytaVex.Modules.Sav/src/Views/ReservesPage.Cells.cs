using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CytaVex.Modules.Sav.Views;

/// <summary>
/// The cell and option builders <see cref="BuildReservesGrid"/> and the filter name, over the
/// code-built pieces of the page; their resource lookups go through this page, then the
/// application.
/// </summary>
public partial class ReservesPage
{
    private Control BuildStatusOption() => BuildStatusOptionText();

    private Control BuildSeverityOption() => BuildSeverityOptionText();

    private Control BuildSeverityCell() => BuildSeverityChip();

    private Control BuildPlannedCell() => BuildScheduleCell();

    private Control BuildStatusCell() => BuildStatusChips(new ResourceScope(this));

    private Control BuildActionsCell() => BuildReserveRowActions(new ResourceScope(this));

    private Control BuildRowDetails() => BuildInlineForms(new ResourceScope(this));

    private sealed class ResourceScope(StyledElement owner) : IServiceProvider, IAvaloniaXamlIlParentStackProvider
    {
        public IEnumerable<object> Parents => Application.Current is { } app ? [owner, app] : [owner];
        public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }
}
