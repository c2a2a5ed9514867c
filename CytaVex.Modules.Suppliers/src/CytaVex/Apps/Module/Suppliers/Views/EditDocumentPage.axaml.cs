/*
 * Shows an EditDocumentViewModel for one file in a window the user can drag by its top bar and
 * close with a button. Pressing the top bar records a start point, each move shifts the window by
 * the pointer's offset from it, and release ends the drag.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using cytaVex.apps.Module.Suppliers.ViewModels.Overview;
using cytaVex.Files;
using ReactiveUI;

namespace cytaVex.apps.Module.Suppliers.Views;

public partial class EditDocumentPage : ReactiveWindow<EditDocumentViewModel>, IScreen
{
    private bool _mouseDownForWindowMoving = false;
    private PointerPoint _originalPoint;
    private EditDocumentViewModel vm;

    public RoutingState Router { get; }

    public EditDocumentPage()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
        });
    }

    public EditDocumentPage(File detail)
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
        });

        // Setting the data context runs OnDataContextChanged, which caches the view model in vm.
        DataContext = new EditDocumentViewModel(detail);
        CloseButton.Click += CloseWindow;
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // This is null when the data context is any other type.
        vm = DataContext as EditDocumentViewModel;
    }

    private void TopbarBack_PointerMoved(object sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving) return;
        var currentPoint = e.GetCurrentPoint(this);
        // Both points are relative to the window, which moves with the pointer, so the start point
        // stays valid. For example, pressing at (10,5) and moving to (30,8) shifts the window by
        // (20,3).
        Position = new PixelPoint(Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X),
            Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
    }

    private void TopbarBack_PointerReleased(object sender, PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }

    private void TopbarBack_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // A maximized or full-screen window is not dragged.
        if (WindowState is WindowState.Maximized or WindowState.FullScreen)
        {
            return;
        }

        _mouseDownForWindowMoving = true;
        _originalPoint = e.GetCurrentPoint(this);
    }

    private void CloseWindow(object? sender, RoutedEventArgs e)
    {
        var parent = (Window) VisualRoot;
        parent.Close();
    }
}
