/*
 * Border-derived view whose constructor builds its content from the paired Avalonia markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CytaVex.Apps.MVVM.Behaviors;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class AddClientSliderView :Border
{
    public AddClientSliderView()
    {
        // Named controls from the markup are unset until this call has run.
        InitializeComponent();
    }
}
