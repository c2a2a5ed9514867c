/*
 * Code-behind for a delete-supplier window built from a project id and a GetSupplierDto, with its
 * top bar acting as a drag handle. A press outside the maximized or full-screen states sets a flag
 * and stores the pointer position. Each move while the flag is set offsets the window, and a
 * release stops the drag.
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

public partial class DeleteSupplier : ReactiveWindow<DeleteSupplierViewModel>
{
    private bool _mouseDownForWindowMoving;

    private PointerPoint _originalPoint;

    public DeleteSupplier(Guid projectId, GetSupplierDto getSupplierDto)
    {
        InitializeComponent();

        this.WhenActivated(disposables => { });

        // The as cast leaves DataContext null if the created object is not a
        // DeleteSupplierViewModel.
        DataContext =
            ApplicationServiceProvider.CreateInstance(typeof(DeleteSupplierViewModel), projectId, getSupplierDto) as
                DeleteSupplierViewModel;
    }

    private void TopbarBack_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving)
        {
            return;
        }
        
        PointerPoint targetItem = e.GetCurrentPoint(this);
        // The offset comes from the window-relative grab point: a grab at (30,20) with the pointer
        // now at (40,12) moves the window 10 px right and 8 px up.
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
