/*
 * Builds in code the visual tree for one block card in the document template editor. The card is a
 * bordered row with a drag grip, the block's own content, and move and delete buttons. Styling
 * values and tooltips come from resource and localization extensions resolved through the passed
 * service provider, and SetOrBind either binds or sets each result. Commands come from the
 * DataContext of the nearest UserControl ancestor, and the card's own DataContext, the block, is
 * passed as their parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

public partial class DocumentTemplateEditorView : ReactiveUserControl<DocumentTemplateEditorViewModel>
{

    private static Control BuildDocumentBlock(IServiceProvider serviceProvider)
    {
        var block = new Border();
        block.Classes.Add("DocumentBlock");
        block.BindClass("Selected", new Binding("IsSelected"), null!);
        // A transparent brush rather than none lets the whole card area receive pointer presses,
        // not just the parts its children draw.
        block.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
        SetOrBind(block, Decorator.PaddingProperty, Resource(serviceProvider, "PaddingTight"));
        SetOrBind(block, Border.CornerRadiusProperty, Resource(serviceProvider, "CornerRadiusControl"));

        // Pressing anywhere on the card runs SelectBlockCommand with the block as its parameter.
        var selectAction = new InvokeCommandAction();
        // The action is not in the visual tree, so the card anchors the ancestor lookup.
        BindingOperations.Apply(selectAction, InvokeCommandActionBase.CommandProperty,
            ViewModelCommand("SelectBlockCommand").Initiate(selectAction, InvokeCommandActionBase.CommandProperty, block)!);
        // An empty binding path yields the DataContext itself, so the parameter is the block this
        // card shows.
        selectAction.Bind(InvokeCommandActionBase.CommandParameterProperty, new Binding());
        var pointerPressed = new EventTriggerBehavior { EventName = "PointerPressed" };
        pointerPressed.Actions.Add(selectAction);
        Interaction.GetBehaviors(block).Add(pointerPressed);

        // The grip and the handles size to their content, and the block content takes the
        // remaining width.
        var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        block.Child = layout;

        var dragGrip = new Border { Name = "DragGrip" };
        Grid.SetColumn(dragGrip, 0);
        dragGrip.Classes.Add("DragGrip");
        SetOrBind(dragGrip, ToolTip.TipProperty, Localized(serviceProvider, "BlockDrag"));
        dragGrip.Child = CreateIcon(serviceProvider, 10d, "BlockGripIcon");
        layout.Children.Add(dragGrip);

        var content = new ContentControl();
        Grid.SetColumn(content, 1);
        content.Bind(ContentControl.ContentProperty, new Binding());
        layout.Children.Add(content);

        var handles = new StackPanel { Orientation = Orientation.Horizontal };
        Grid.SetColumn(handles, 2);
        // The move and delete handles are shown only while the block's IsSelected is true.
        handles.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        handles.VerticalAlignment = VerticalAlignment.Top;
        SetOrBind(handles, Layoutable.MarginProperty, Resource(serviceProvider, "GapTightLeft"));
        handles.Children.Add(CreateBlockHandle(serviceProvider, "MoveUpCommand", "BlockMoveUp", 13d, "PointTopIcon"));
        handles.Children.Add(CreateBlockHandle(serviceProvider, "MoveDownCommand", "BlockMoveDown", 13d, "PointBottomIcon"));
        handles.Children.Add(CreateBlockHandle(serviceProvider, "DeleteBlockCommand", "Delete", 11d, "CloseThinIcon"));
        layout.Children.Add(handles);

        return block;
    }

    /// <summary>
    /// Makes one small button bound by name to a view-model command, with the block as parameter, a
    /// localized tooltip and an icon of the given width.
    /// </summary>
    private static Button CreateBlockHandle(IServiceProvider serviceProvider, string commandName, string tipKey, double iconWidth, string iconKey)
    {
        var button = new Button();
        button.Classes.Add("BlockHandle");
        button.Bind(Button.CommandProperty, ViewModelCommand(commandName));
        button.Bind(Button.CommandParameterProperty, new Binding());
        SetOrBind(button, ToolTip.TipProperty, Localized(serviceProvider, tipKey));
        button.Content = CreateIcon(serviceProvider, iconWidth, iconKey);
        return button;
    }

    /// <summary>
    /// The path stretches uniformly inside a fixed-width Viewbox, so its geometry scales to that
    /// width and keeps its aspect ratio.
    /// </summary>
    private static Viewbox CreateIcon(IServiceProvider serviceProvider, double width, string iconKey)
    {
        var icon = new Path { Stretch = Stretch.Uniform };
        SetOrBind(icon, Path.DataProperty, Resource(serviceProvider, iconKey));
        return new Viewbox { Width = width, Child = icon };
    }

    /// <summary>
    /// For example, "MoveUpCommand" becomes the path "DataContext.MoveUpCommand", read from the
    /// nearest ancestor UserControl rather than from the block.
    /// </summary>
    private static Binding ViewModelCommand(string commandName) =>
        new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        };

    private static object? Resource(IServiceProvider serviceProvider, string key) =>
        new StaticResourceExtension(key).ProvideValue(serviceProvider);

    private static object? Localized(IServiceProvider serviceProvider, string key) =>
        new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);

    /// <summary>
    /// A binding is attached so the property follows later changes, and any other value, null
    /// included, is set once.
    /// </summary>
    private static void SetOrBind(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }
}
