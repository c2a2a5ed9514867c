/*
 * Shows a window for deleting a supplier, built around a view model made from a project id and a
 * supplier DTO. The top bar's press, move and release handlers share a flag and a start point so
 * the user can drag the window. The close button closes the window.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Suppliers;
using ReactiveUI;
using cytaVex.Suppliers.Dtos;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Suppliers;

public partial class DeleteSupplier : ReactiveWindow<DeleteSupplierViewModel>
{
    /// <summary>
    /// Set on a top bar press and cleared on release; while false, pointer moves are ignored.
    /// </summary>
    private bool _mouseDownForWindowMoving;
    private PointerPoint _originalPoint;
    
    public DeleteSupplier(
        Guid projectId,
        GetSupplierDto getSupplierDto  
        )
    {
        InitializeComponent();
        
        this.WhenActivated(disposables => { });
        DataContext = new DeleteSupplierViewModel(
            projectId,
            getSupplierDto  
        );
    }
    

    private void TopbarBack_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving)
            return;

        var currentPoint = e.GetCurrentPoint(this);
        // The pointer stays at the same spot relative to the window, so the window shifts by how
        // far the pointer is from that spot. Example: pressed at (10,5), now at (30,5), so the
        // window moves 20 px right. Fractions are truncated by the int cast.
        Position = new PixelPoint(Position.X + (int) (currentPoint.Position.X - _originalPoint.Position.X),
            Position.Y + (int) (currentPoint.Position.Y - _originalPoint.Position.Y));
    }


    private void TopbarBack_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }

    private void TopbarBack_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // While maximized or full screen no drag starts, so pointer moves leave the position
        // alone.
        if (WindowState == WindowState.Maximized || WindowState == WindowState.FullScreen)
            return;

        _mouseDownForWindowMoving = true;
        _originalPoint = e.GetCurrentPoint(this);
    }
    
    private void CloseButtonClick(object? sender, RoutedEventArgs e)
    {
        ((Window)VisualRoot!).Close();
    }
}
