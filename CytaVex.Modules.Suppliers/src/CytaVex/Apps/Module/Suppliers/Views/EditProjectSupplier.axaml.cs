using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Projects.Dtos;
using CytaVex.Suppliers.Dtos;
using ReactiveUI;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class EditProjectSupplier : ReactiveWindow<EditProjectSupplierViewModel>
{
    private bool _mouseDownForWindowMoving = false;
    private PointerPoint _originalPoint;

    public EditProjectSupplier()
    {
        InitializeComponent();
#if DEBUG
        this.AttachDevTools();
#endif
        this.WhenActivated(disposables => { });
    }

    public EditProjectSupplier(GetProjectDto getProjectDto, GetSupplierDto getSupplierDto)
    {
        InitializeComponent();
#if DEBUG
        this.AttachDevTools();
#endif
        this.WhenActivated(disposables => { });
        DataContext = (EditProjectSupplierViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(EditProjectSupplierViewModel), new object[] { getProjectDto, getSupplierDto });
    }

    private void TopbarBack_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving)
        {
            return;
        }

        var currentPoint = e.GetCurrentPoint(this);
        // 计算偏移量，并更新窗口位置
        Position = new PixelPoint(
            Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X),
            Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y)
        );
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

        // 标记鼠标按下
        _mouseDownForWindowMoving = true;
        _originalPoint = e.GetCurrentPoint(this);
    }

    private void CloseButtonClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        ((Window)VisualRoot!).Close();
    }
}
