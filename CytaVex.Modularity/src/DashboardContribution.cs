namespace CytaVex.Modularity;

using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// A widget that the app shows on the landing dashboard, declared by the Module
/// that owns what it shows — the same principle as <see cref="MenuContribution"/>.
///
/// The SDK knows a widget by its ViewModel's type and nothing about how it is
/// rendered; the shell locates the View from the ViewModel, so nothing registers
/// it twice.
/// </summary>
public sealed class DashboardContribution
{
    /// <summary>
    /// The widget's ViewModel. The product's startup wiring resolves it from the
    /// container and the View is located from the type by convention.
    /// </summary>
    public required Type WidgetViewModelType { get; init; }

    /// <summary>
    /// Ascending order within the dashboard.
    /// </summary>
    public int Order { get; init; }

    /// <summary>
    /// The Permission an admin can grant each Role (see <see cref="PermissionContribution"/>).
    ///
    /// Null means always shown. Otherwise the shell checks this itself, against
    /// the same membership the ViewModels consult.
    /// </summary>
    public string? RequiredPermission { get; init; }

    /// <summary>
    /// The smallest height the widget may be resized to, so resize grips can never
    /// collapse a widget below what its View can show. Defaults to the height
    /// nearly every widget is designed for; override only when a widget genuinely
    /// has a different floor.
    /// </summary>
    public double MinHeight { get; init; } = 320;
}
