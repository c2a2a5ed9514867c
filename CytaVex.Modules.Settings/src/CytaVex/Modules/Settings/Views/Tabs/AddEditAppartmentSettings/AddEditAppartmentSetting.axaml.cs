/*
 * Avalonia window for adding or editing an apartment setting. The constructor that takes a short
 * setting DTO builds an AddEditApartmentViewModel from it and wires the close button; the
 * parameterless constructor does neither. Pressing, moving and releasing the pointer on the top
 * bar drag the window. Leaving the name or description box empty flags that box with a validation
 * error.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.AddEditApartmentViewModels;
using ReactiveUI;
using System;
using System.Reactive.Concurrency;

namespace cytaVex.Modules.Settings.Views.Tabs.AddEditAppartmentSettings;

public partial class AddEditAppartmentSetting : ReactiveWindow<AddEditApartmentViewModel>, IScreen
{
    private SolidColorBrush borderColor = new(Colors.Red);

    private bool _mouseDownForWindowMoving = false;
    /// <summary>
    /// Pointer position relative to the window, recorded at press time; each move is measured
    /// against it.
    /// </summary>
    private PointerPoint _originalPoint;

    private AddEditApartmentViewModel vm;

    public AddEditAppartmentSetting()
    {
        InitializeComponent();

        this.WhenActivated(disposables => { });
    }

    public AddEditAppartmentSetting(Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos.GetAppartmentSettingShortDto existingApartmentFacadeDto)
    {
        InitializeComponent();
        this.WhenActivated(disposables => { });

        DataContext = new AddEditApartmentViewModel(existingApartmentFacadeDto);

        CloseButton.Click += CloseWindow;
    }

    public RoutingState Router { get; } = new RoutingState();

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // vm ends up null whenever the DataContext is not an AddEditApartmentViewModel.
        vm = DataContext as AddEditApartmentViewModel;
    }

    private void TopbarBack_PointerMoved(object sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving)
            return;

        var currentPoint = e.GetCurrentPoint(this);
        // Shifts the window by the pointer's offset from the press point. For example, pressed at
        // (10,5) and now at (25,3), the window moves 15 right and 2 up. Because the point is
        // window-relative and the window follows it, each move applies only the newest offset.
        Position = new PixelPoint(Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X),
            Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
    }

    private void TopbarBack_PointerReleased(object sender, PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }

    private void TopbarBack_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Dragging never starts while fullscreen or maximized, so those layouts keep their
        // position.
        if (WindowState == WindowState.FullScreen || WindowState == WindowState.Maximized)
            return;

        _mouseDownForWindowMoving = true;
        _originalPoint = e.GetCurrentPoint(this);
    }

    private void CloseWindow(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var window = this.VisualRoot as Window;
        window.Close();
    }

    private void TextBox_LostFocus(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        string Text = (sender as TextBox).Text;
        object tag = (sender as TextBox)?.Tag;
        string name = (sender as TextBox)?.Name;
        // The control's Name selects which box is checked; any other name leaves errors untouched.
        switch (name)
        {
            case "nameTextBox":
                if (string.IsNullOrEmpty(nameTextBox.Text))
                {
                    var observable = nameTextBox.GetBindingObservable(TextBox.TextProperty);
                    // An empty box gets an error shown through DataValidationErrors. Text present
                    // clears it again.
                    DataValidationErrors.SetError(nameTextBox, new Exception("Error Message"));
                }
                else
                {
                    DataValidationErrors.ClearErrors(nameTextBox);
                }
                break;
            case "descriptionTextBox":
                if (string.IsNullOrEmpty(descriptionTextBox.Text))
                {
                    var observable = descriptionTextBox.GetBindingObservable(TextBox.TextProperty);
                    DataValidationErrors.SetError(descriptionTextBox, new Exception("Error Message"));
                }
                else
                {
                    DataValidationErrors.ClearErrors(descriptionTextBox);
                }
                break;
        }
    }
}
