/*
 * A user control for a client section that exposes two styled properties and drives a popup named
 * SearchClientPopup: releasing the pointer over the search text box opens it, and selecting a
 * searched client closes it.
 */
namespace CytaVex.Modules.Promotions.Views.Project.Sections;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using CytaVex.Modules.Promotions.ViewModels.Project;

/// <summary>
///     Client Section
/// </summary>
public partial class ClientSection : UserControl
{

    /// <summary>
    /// Defaults to true with one-way binding, so the section starts expanded unless a binding or
    /// setter changes it.
    /// </summary>
    public static readonly StyledProperty<bool> IsSectionExpandedProperty = AvaloniaProperty.Register<ClientSection, bool>(nameof(IsSectionExpanded), true, defaultBindingMode: BindingMode.OneWay);

    public bool IsSectionExpanded
    {
        get
        {
            return GetValue(IsSectionExpandedProperty);
        }
        set
        {
            SetValue(IsSectionExpandedProperty, value);
        }
    }

    /// <summary>
    /// Holds any object, null by default; this class only stores it.
    /// </summary>
    public static readonly StyledProperty<object?> ExtraProperty = AvaloniaProperty.Register<ClientSection, object?>(nameof(Extra), null, defaultBindingMode: BindingMode.OneWay);

    public object? Extra
    {
        get
        {
            return GetValue(ExtraProperty);
        }
        set
        {
            SetValue(ExtraProperty, value);
        }
    }

    public ClientSection()
    {
        InitializeComponent();
    }

    /// <summary>
    ///     Searched Client Select Click
    /// </summary>
    private void OnSearchedClientSelectClick(object? sender, RoutedEventArgs e)
    {
        // The null-conditional call does nothing if no popup of that name is found.
        this.FindControl<Popup>("SearchClientPopup")?.Close();
    }

    private void SearchClientTextBoxPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        Popup? popup = this.FindControl<Popup>("SearchClientPopup");

        // Opens only when closed, so repeated clicks in the text box leave an open popup as it is.
        if (popup is not null && !popup.IsOpen)
        {
            popup.Open();
        }
    }
}
