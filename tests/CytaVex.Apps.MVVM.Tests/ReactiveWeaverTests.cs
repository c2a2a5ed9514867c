/*
 * Checks that a [Reactive] property of ViewModelBase raises PropertyChanged only when its value
 * changes, and that WhenAnyValue emits the starting null before each new value.
 */
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;

namespace CytaVex.Apps.MVVM.Tests;

/// <summary>The ReactiveUI.Fody stand-in weaves the [Reactive] properties of the library's view models.</summary>
public sealed class ReactiveWeaverTests
{
    [Fact]
    public void AReactivePropertyRaisesItsChangeOnlyForANewValue()
    {
        var viewModel = new ViewModelBase();
        var changed = new List<string>();
        var values = new List<string>();
        viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        using var subscription = viewModel.WhenAnyValue(x => x.LoadErrorText).Subscribe(values.Add);

        viewModel.LoadErrorText = "first";
        // Assigning the same string again raises nothing, which is why three assignments give two
        // change events and three observed values.
        viewModel.LoadErrorText = "first";
        viewModel.LoadErrorText = "second";

        Assert.Equal(["LoadErrorText", "LoadErrorText"], changed.Where(n => n == nameof(ViewModelBase.LoadErrorText)));
        Assert.Equal([null, "first", "second"], values);
    }
}
