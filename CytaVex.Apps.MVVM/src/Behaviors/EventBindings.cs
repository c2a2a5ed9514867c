using System.Windows.Input;
using Avalonia;
using Avalonia.Input;

namespace CytaVex.Apps.MVVM.Behaviors;

/// <summary>
/// Pointer events of an element run view model commands with the event's arguments
/// (e.g. dragging a dialog by its top bar).
/// </summary>
public static class EventBindings
{
    public static readonly AttachedProperty<ICommand> PointerPressedCommandProperty =
        AvaloniaProperty.RegisterAttached<InputElement, ICommand>("PointerPressedCommand", typeof(EventBindings));

    public static readonly AttachedProperty<ICommand> PointerMovedCommandProperty =
        AvaloniaProperty.RegisterAttached<InputElement, ICommand>("PointerMovedCommand", typeof(EventBindings));

    public static readonly AttachedProperty<ICommand> PointerReleasedCommandProperty =
        AvaloniaProperty.RegisterAttached<InputElement, ICommand>("PointerReleasedCommand", typeof(EventBindings));

    static EventBindings()
    {
        PointerPressedCommandProperty.Changed.AddClassHandler<InputElement>((e, a) =>
            Hook(e, a, InputElement.PointerPressedEvent, PointerPressedCommandProperty));
        PointerMovedCommandProperty.Changed.AddClassHandler<InputElement>((e, a) =>
            Hook(e, a, InputElement.PointerMovedEvent, PointerMovedCommandProperty));
        PointerReleasedCommandProperty.Changed.AddClassHandler<InputElement>((e, a) =>
            Hook(e, a, InputElement.PointerReleasedEvent, PointerReleasedCommandProperty));
    }

    public static ICommand GetPointerPressedCommand(InputElement e) => e.GetValue(PointerPressedCommandProperty);

    public static void SetPointerPressedCommand(InputElement e, ICommand value) => e.SetValue(PointerPressedCommandProperty, value);

    public static ICommand GetPointerMovedCommand(InputElement e) => e.GetValue(PointerMovedCommandProperty);

    public static void SetPointerMovedCommand(InputElement e, ICommand value) => e.SetValue(PointerMovedCommandProperty, value);

    public static ICommand GetPointerReleasedCommand(InputElement e) => e.GetValue(PointerReleasedCommandProperty);

    public static void SetPointerReleasedCommand(InputElement e, ICommand value) => e.SetValue(PointerReleasedCommandProperty, value);

    private static void Hook<TArgs>(InputElement element, AvaloniaPropertyChangedEventArgs change,
        Avalonia.Interactivity.RoutedEvent<TArgs> routedEvent, AttachedProperty<ICommand> property)
        where TArgs : Avalonia.Interactivity.RoutedEventArgs
    {
        // Hooked once, when the first command is set; the handler reads the command in force.
        if (change.OldValue == null && change.NewValue != null)
            element.AddHandler(routedEvent, (_, args) =>
            {
                var command = element.GetValue(property);
                if (command?.CanExecute(args) == true)
                    command.Execute(args);
            });
    }
}
