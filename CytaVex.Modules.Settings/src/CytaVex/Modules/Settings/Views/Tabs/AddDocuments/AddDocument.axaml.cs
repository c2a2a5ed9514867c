/*
 * A borderless-style Avalonia window for a DocumentsViewModel that creates its own view model and
 * lets the user drag it by its top bar. Pressing the bar records the start point and sets a flag,
 * moving shifts the window by the offset from that point, and releasing clears the flag. The close
 * handler shuts the window that hosts it.
 */
using System;
using Avalonia.ReactiveUI;
using ReactiveUI;
using cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.Documents;
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace cytaVex.Modules.Settings.Views.Tabs.AddDocuments;

public partial class AddDocument : ReactiveWindow<DocumentsViewModel>, IScreen
{
    private bool _mouseDownForWindowMoving;
    private PointerPoint _originalPoint;
    private TextBox addressTextBox;
    private Button closeButton;
    private TextBox emailTextBox;
    private TextBox firstNameTextBox;
    private TextBox lastNameTextBox;
    private CheckBox MyCheckBox;
    private TextBox phoneTextBox;
    private DocumentsViewModel vm;
    private SolidColorBrush borderColor = new SolidColorBrush(Colors.Red, 1);
    
    public AddDocument()
    {
        InitializeComponent();
        this.WhenActivated(disposables => { });
        // Assigning DataContext raises OnDataContextChanged, which caches this new view model in
        // vm.
        DataContext = new DocumentsViewModel();
    }


    public RoutingState Router { get; } = new RoutingState();


    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // vm becomes null if the DataContext is any other type or is cleared.
        vm = DataContext as DocumentsViewModel;
    }

    private void TopbarBack_PointerMoved(object sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving) return;

        var currentPoint = e.GetCurrentPoint(this);
        // Example: pressed at (10,5) and moved to (15,5) shifts the window 5 pixels right;
        // fractional offsets are truncated by the int cast.
        Position = new PixelPoint(Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X),
            Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
    }


    private void TopbarBack_PointerReleased(object sender, PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }


    private void TopbarBack_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Dragging is not started while the window is maximized or full screen.
        if (WindowState == WindowState.Maximized || WindowState == WindowState.FullScreen) return;
        _mouseDownForWindowMoving = true;
        _originalPoint = e.GetCurrentPoint(this);
    }

    private void CloseWindow(object sender, RoutedEventArgs e)
    {
        // Closes the top-level window even if the handler's sender is a nested control.
        if (VisualRoot is Window window) window.Close();
    }
}
