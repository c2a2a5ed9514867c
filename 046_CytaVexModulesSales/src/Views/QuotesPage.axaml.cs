using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Sales.ViewModels;

namespace CytaVex.Modules.Sales.Views;

public class QuotesPage : ReactiveUserControl<QuotesViewModel>
{
    public QuotesPage()
    {
        InitializeComponent();
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.18.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
