using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>
/// Panneau latéral creation / édition d'une immobilisation (asset, fixed asset).
/// </summary>
public class AddEditFixedAssetView : ReactiveUserControl<AddEditFixedAssetViewModel>
{
	public AddEditFixedAssetView()
	{
		InitializeComponent(true);
	}

	[GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.18.0")]
	[ExcludeFromCodeCoverage]
	public void InitializeComponent(bool loadXaml = true)
	{
		if (loadXaml)
		{
			global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
		}
	}
}
