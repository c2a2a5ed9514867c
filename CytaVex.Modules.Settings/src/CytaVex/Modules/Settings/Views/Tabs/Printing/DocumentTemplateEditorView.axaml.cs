/*
 * Code-behind for a template editor that handles three things: undo and redo shortcuts, bold and
 * italic buttons for the focused text box, and drag reordering of the blocks in BlockList. Ctrl+Z,
 * Ctrl+Shift+Z and Ctrl+Y are mapped to the view model's undo and redo commands. Dragging works in
 * stages sharing the two pressed-state fields: a press on a DragGrip records the block and
 * position, and moving past DragThreshold starts a drag carrying the block. A drop on another
 * block then asks the view model to move it between their indices.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

public partial class DocumentTemplateEditorView : ReactiveUserControl<DocumentTemplateEditorViewModel>
{
    /// <summary>
    /// The pointer must stay closer than this on both axes to stay a press; moving 4 or more along
    /// either axis starts a drag.
    /// </summary>
    private const double DragThreshold = 4;
    private readonly string _blockFormat = "cytavex/block";
    private Point? _pressedAt;
    private BlockVm? _pressedBlock;

    public DocumentTemplateEditorView()
    {
        InitializeComponent();
        // Tunnel routing lets these handlers see pointer events before the child controls under
        // the pointer handle them.
        BlockList.AddHandler(InputElement.PointerPressedEvent, OnBlockPointerPressed, RoutingStrategies.Tunnel);
        BlockList.AddHandler(InputElement.PointerMovedEvent, OnBlockPointerMoved, RoutingStrategies.Tunnel);
        BlockList.AddHandler(InputElement.PointerReleasedEvent, OnBlockPointerReleased, RoutingStrategies.Tunnel);
        DragDrop.SetAllowDrop(BlockList, true);
        BlockList.AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        BlockList.AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // Making the view focusable lets Focus() after undo or redo keep keyboard focus inside
        // this control, so later shortcuts still reach OnKey.
        Focusable = true;
        AddHandler(InputElement.KeyDownEvent, OnKey, RoutingStrategies.Tunnel);
    }

    private void OnKey(object? sender, KeyEventArgs args)
    {
        var vm = ViewModel;
        if (vm is null)
        {
            return;
        }
        if (!args.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            return;
        }
        var shift = args.KeyModifiers.HasFlag(KeyModifiers.Shift);
        System.Windows.Input.ICommand? command = args.Key switch
        {
            Key.Z => shift ? vm.RedoCommand : vm.UndoCommand,
            Key.Y => vm.RedoCommand,
            _ => null
        };
        if (command is null)
        {
            return;
        }
        // The key is marked handled even when the command cannot run, so the shortcut is not
        // handled further down the route.
        args.Handled = true;
        if (command.CanExecute(null))
        {
            command.Execute(null);
            Focus();
        }
    }

    private void OnBold(object? sender, RoutedEventArgs args) => Wrap("**");

    private void OnItalic(object? sender, RoutedEventArgs args) => Wrap("*");

    private void Wrap(string marker)
    {
        if (TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() is not TextBox box)
        {
            return;
        }
        var text = box.Text ?? string.Empty;
        // The selection may run backwards, so Min and Max put it in order, and clamping keeps both
        // ends within the text.
        var start = System.Math.Clamp(System.Math.Min(box.SelectionStart, box.SelectionEnd), 0, text.Length);
        var end = System.Math.Clamp(System.Math.Max(box.SelectionStart, box.SelectionEnd), 0, text.Length);
        var selected = text.Substring(start, end - start);
        box.Text = text.Substring(0, start) + marker + selected + marker + text.Substring(end);
        // Selecting "ab" in "xaby" (start 1, end 3) with "**" gives "x**ab**y" and caret 3+4=7,
        // just after the closing marker. With an empty selection at 1, the caret is 3, between the
        // two markers.
        var caret = start == end ? start + marker.Length : end + (marker.Length * 2);
        box.SelectionStart = box.SelectionEnd = caret;
        box.CaretIndex = caret;
    }

    private void OnBlockPointerPressed(object? sender, PointerPressedEventArgs args)
    {
        // Resetting first means a press outside a grip cancels any leftover pending drag.
        _pressedAt = null;
        _pressedBlock = null;

        if (!IsGrip(args.Source as Visual))
        {
            return;
        }
        var block = BlockOf(args.Source as Visual);
        if (block is null)
        {
            return;
        }
        _pressedAt = args.GetPosition(BlockList);
        _pressedBlock = block;
    }

    private void OnBlockPointerMoved(object? sender, PointerEventArgs args)
    {
        if (_pressedAt is not { } origin || _pressedBlock is not { } block)
        {
            return;
        }
        var current = args.GetPosition(BlockList);
        if (System.Math.Abs(current.X - origin.X) < DragThreshold
            && System.Math.Abs(current.Y - origin.Y) < DragThreshold)
        {
            return;
        }
        // Clearing the origin stops further moves in the same press from starting another drag;
        // the block stays set until release.
        _pressedAt = null;
        var data = new DataObject();
        data.Set(_blockFormat, block);
        DragDrop.DoDragDrop(args, data, DragDropEffects.Move);
    }

    private void OnBlockPointerReleased(object? sender, PointerReleasedEventArgs args)
    {
        _pressedAt = null;
        _pressedBlock = null;
    }

    private void OnDragOver(object? sender, DragEventArgs args)
    {
        // Only data in the block format is accepted, so other dragged data shows no drop effect.
        args.DragEffects = args.Data.Contains(_blockFormat) ? DragDropEffects.Move : DragDropEffects.None;
    }

    private void OnDrop(object? sender, DragEventArgs args)
    {
        var vm = ViewModel;
        if (vm is null)
        {
            return;
        }
        if (args.Data.Get(_blockFormat) is not BlockVm dragged)
        {
            return;
        }
        var target = BlockOf(args.Source as Visual);
        if (target is null)
        {
            return;
        }
        // Both indices are looked up in the current Blocks collection at drop time.
        vm.MoveBlock(vm.Blocks.IndexOf(dragged), vm.Blocks.IndexOf(target));
    }

    /// <summary>
    /// The upward search stops at the first ContentPresenter, so the grip must lie inside the same
    /// item's template.
    /// </summary>
    private static bool IsGrip(Visual? from)
    {
        for (var current = from; current is not null; current = current.GetVisualParent())
        {
            if (current is Control control && control.Name == "DragGrip")
            {
                return true;
            }
            if (current is Avalonia.Controls.Presenters.ContentPresenter)
            {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks up from the visual and returns the first BlockVm found as a DataContext, or null if
    /// none is found.
    /// </summary>
    private static BlockVm? BlockOf(Visual? from)
    {
        for (var current = from; current is not null; current = current.GetVisualParent())
        {
            if (current is Control control && control.DataContext is BlockVm block)
            {
                return block;
            }
        }
        return null;
    }
}
