/*
 * Code-behind for an edit-supplier window whose view model is created from a project id and a
 * GetSupplierDto. Dragging the top bar moves the window: a press records where the pointer grabbed
 * it, a move repositions the window by the distance from that point, a release ends the drag, and
 * the close button closes the window.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Suppliers.Dtos;
using ReactiveUI;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class EditSupplier : ReactiveWindow<EditSupplierViewModel>
{
    /// <summary>
    /// True only between a top-bar press and release, so PointerMoved does nothing otherwise.
    /// </summary>
    private bool _mouseDownForWindowMoving;

    private PointerPoint _originalPoint;

    public EditSupplier(Guid projectId, GetSupplierDto getSupplierDto)
    {
        InitializeComponent();

        this.WhenActivated(disposables => { });

        DataContext =
            ApplicationServiceProvider.CreateInstance(typeof(EditSupplierViewModel), projectId, getSupplierDto) as
                EditSupplierViewModel;
    }

    private void TopbarBack_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving)
        {
            return;
        }
        
        PointerPoint targetItem = e.GetCurrentPoint(this);
        // The int casts truncate fractional pointer offsets to whole pixels, so a 3.7 px move
        // shifts the window 3 px.
        Position = new PixelPoint(Position.X + (int)(targetItem.Position.X - _originalPoint.Position.X), Position.Y + (int)(targetItem.Position.Y - _originalPoint.Position.Y));
    }
    
    private void TopbarBack_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }

    private void TopbarBack_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (WindowState == WindowState.Maximized || WindowState == WindowState.FullScreen)
        {
            return;
        }

        _mouseDownForWindowMoving = true;
        _originalPoint = e.GetCurrentPoint(this);
    }

    private void CloseButtonClick(object? sender, RoutedEventArgs e)
    {
        ((Avalonia.Controls.Window)this.VisualRoot).Close();
    }
}
