/*
 * A dialog window for an AddDocumentViewModel that the user can drag by its top bar and close with
 * a button. Pointer press records the grab point, each pointer move shifts the window by the
 * offset from it, and release ends the drag. The data context is cached in a field whenever it
 * changes.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;


using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;

using cytaVex.apps.Module.Suppliers.ViewModels.Overview;
using ReactiveUI;



namespace cytaVex.apps.Module.Suppliers.Views;

public partial class AddDocumentPage : ReactiveWindow<AddDocumentViewModel>, IScreen
{
    /// <summary>
    /// Set on press and cleared on release; while false, pointer moves are ignored.
    /// </summary>
    private bool _mouseDownForWindowMoving = false;
    /// <summary>
    /// Position is taken relative to the window, which moves with the pointer, so each move applies
    /// only the drift since the last shift.
    /// </summary>
    private PointerPoint _originalPoint;
    private AddDocumentViewModel vm;
    public AddDocumentPage()
    {
        InitializeComponent();
        this.WhenActivated(disposables => { });
        CloseButton.Click += CloseWindow;
    }


    public RoutingState Router { get; }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Becomes null if the new data context is some other type.
        vm = this.DataContext as AddDocumentViewModel;
        
    }


    private void TopbarBack_PointerMoved(object sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving)
            return;

        PointerPoint currentPoint = e.GetCurrentPoint(this);
        // Example: grabbed at (10,5), pointer now at (14,3) moves the window 4 right and 2 up; the
        // int cast drops fractions.
        Position = new PixelPoint(Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X),
            Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
    }

    private void TopbarBack_PointerReleased(object sender, PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }

    private void TopbarBack_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // 当前窗口最大化或者全屏不允许拖动
        if (WindowState == WindowState.FullScreen || WindowState == WindowState.Maximized)
            return;

        _mouseDownForWindowMoving = true;
        _originalPoint = e.GetCurrentPoint(this);
    }

    private void CloseWindow(object sender, RoutedEventArgs e)
    {
        // Closes the window that hosts this view.
        var ee = (Window)this.VisualRoot;
        ee.Close();
    }
}
