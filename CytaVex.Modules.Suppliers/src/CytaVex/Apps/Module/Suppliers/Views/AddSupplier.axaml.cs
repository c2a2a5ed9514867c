/*
 * Code-behind for a borderless add-supplier window. The constructor builds its view model from a
 * project id and an AddSupplierDto, and pointer handlers on the top bar let the user drag the
 * window. A press records the grab point, a move shifts the window while a flag is set, and a
 * release clears the flag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Suppliers.Dtos;
using ReactiveUI;
using System;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class AddSupplier : ReactiveWindow<AddSupplierViewModel>
{
    private bool _mouseDownForWindowMoving;

    private PointerPoint _originalPoint;

    public AddSupplier(Guid projectId, AddSupplierDto addSupplierDto)
    {
        InitializeComponent();

        this.WhenActivated(disposables => { });

        DataContext =
            ApplicationServiceProvider.CreateInstance(typeof(AddSupplierViewModel), projectId, addSupplierDto) as
                AddSupplierViewModel;
    }

    private void TopbarBack_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving)
        {
            return;
        }
        
        PointerPoint targetItem = e.GetCurrentPoint(this);
        // The grab point is window-relative, so shifting the window by the pointer's distance from
        // it keeps the grab point under the cursor: a grab at (10,5) with the pointer now at
        // (25,5) moves the window 15 px right.
        Position = new PixelPoint(Position.X + (int)(targetItem.Position.X - _originalPoint.Position.X), Position.Y + (int)(targetItem.Position.Y - _originalPoint.Position.Y));
    }
    
    private void TopbarBack_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }

    private void TopbarBack_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // A maximized or full-screen window is never dragged.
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
