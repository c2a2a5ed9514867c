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
public partial class AddEditFixedAssetView : ReactiveUserControl<AddEditFixedAssetViewModel>
{
	public AddEditFixedAssetView()
	{
		InitializeComponent(true);
	}
}
