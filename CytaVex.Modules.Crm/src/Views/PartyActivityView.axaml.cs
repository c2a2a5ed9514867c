/*
 * Builds the party activity view's templates in code and gives them a resource scope that looks
 * resources up in the view first, then in the running application. The constructor hands a scope
 * to BuildLayout, and the day-group template makes its own scope for each group. The small
 * factories share three shapes: horizontal wrap panels, buttons that run a view-model command with
 * their item as the parameter, and text blocks that show either a localized value or the item's
 * Label.
 */
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Module.Crm.ViewModels;
using ReactiveUI;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class PartyActivityView : ReactiveUserControl<PartyActivityViewModel>
{
    /// <summary>
    /// Reactive base class supplies the ViewModel property so bindings can activate.
    /// </summary>
    public PartyActivityView()
    {
        // The layout is built in code (PartyActivityView.Layout); its resource lookups go through this
        // view and then the application.
        BuildLayout(new ResourceScope(this));
    }

    /// <summary>Lets the code-built templates look resources up from this view up to the application.</summary>
    private sealed class ResourceScope(StyledElement owner) : IServiceProvider, IAvaloniaXamlIlParentStackProvider
    {
        /// <summary>
        /// The view comes before the application, so the view's resources win over application-wide
        /// ones; with no current application only the view is searched.
        /// </summary>
        public IEnumerable<object> Parents => Application.Current is { } app ? [owner, app] : [owner];
        /// <summary>
        /// Returns this scope for any type it implements, such as the parent stack provider, and
        /// null for any other type.
        /// </summary>
        public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }

    /// <summary>
    /// Each call makes a new template, and the template makes a new WrapPanel each time it is used.
    /// </summary>
    private static FuncTemplate<Panel?> WrapItemsPanel() => new(() => new WrapPanel { Orientation = Orientation.Horizontal });

    private static FuncTemplate<Panel?> CreateStageItemsPanel() => WrapItemsPanel();
    private static FuncTemplate<Panel?> CreateTypeChipsItemsPanel() => WrapItemsPanel();

    /// <summary>An item that runs one of the view model's commands with itself as the parameter.</summary>
    private static IDataTemplate CommandItem(string textPath, string commandName) => new FuncDataTemplate<object>((_, _) =>
    {
        // The right and bottom margin spaces the buttons apart once the wrap panel breaks them
        // into rows.
        var button = new Button { Margin = new Thickness(0, 0, 4, 4), Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand) };
        button.Content = new TextBlock { [!TextBlock.TextProperty] = new Binding(textPath) };
        // The item has no commands of its own, so the command is read from the DataContext of the
        // enclosing UserControl.
        button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        });
        // An empty binding passes the item itself, so a stage button calls ChangeStatusCommand
        // with that stage.
        button.Bind(Button.CommandParameterProperty, new Binding());
        return button;
    });

    private static IDataTemplate CreateStageItemTemplate() => CommandItem("Label", "ChangeStatusCommand");
    private static IDataTemplate CreateAssignableUserItemTemplate() => CommandItem("FullName", "AssignOwnerCommand");

    /// <summary>An enum value shown by its localized name.</summary>
    private static IDataTemplate LocalizedValue() =>
        new FuncDataTemplate<object>((value, _) => new TextBlock { Text = LanguageLocalizer.Instance[value?.ToString() ?? string.Empty] });

    private static IDataTemplate CreateTypeChipItemTemplate() => LocalizedValue();
    private static IDataTemplate CreateFilterTypeItemTemplate() => LocalizedValue();
    private static IDataTemplate CreateDirectionItemTemplate() => LocalizedValue();
    private static IDataTemplate CreateOutcomeItemTemplate() => LocalizedValue();
    private static IDataTemplate CreatePriorityItemTemplate() => LocalizedValue();

    private static IDataTemplate LabelItem() => new FuncDataTemplate<object>((_, _) => new TextBlock { [!TextBlock.TextProperty] = new Binding("Label") });

    private static IDataTemplate CreateLossReasonItemTemplate() => LabelItem();
    private static IDataTemplate CreateRecurrenceItemTemplate() => LabelItem();
    private static IDataTemplate CreateFeedbackItemTemplate() => LabelItem();

    /// <summary>
    /// Not static, because the scope it builds for each group needs this view as its owner.
    /// </summary>
    private IDataTemplate CreateDayGroupItemTemplate() =>
        new FuncDataTemplate<InteractionDayGroup>((_, _) => (Control)TimelineTemplates.BuildDayGroup(new ResourceScope(this)));
}
