/*
 * Advanced block holding a raw Liquid fragment. ToBlock wraps the fragment in a RawBlock, and the
 * constructor starts it as an empty string.
 */
using CytaVex.Print.Documents;

using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

/// <summary>
/// Bloc avancé : fragment Liquid brut.
/// </summary>
public class RawBlockVm : BlockVm
{
	public override string KindKey => "BlockAdvanced";

	[Reactive] public string? Liquid { get; set; }

	public override DocumentBlock ToBlock() => new RawBlock(Liquid);

	public RawBlockVm() : base() => Liquid = string.Empty;
}
