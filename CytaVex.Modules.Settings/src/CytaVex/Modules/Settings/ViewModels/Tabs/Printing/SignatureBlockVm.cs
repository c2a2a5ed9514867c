using System.Collections.ObjectModel;

using CytaVex.Print.Documents;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

/// <summary>
/// Bloc de signatures : une mention par cadre, au moins une.
/// </summary>
public class SignatureBlockVm : BlockVm
{
	public SignatureBlockVm(IReadOnlyList<string>? captions = null)
	{
		Captions = new(
			(captions ?? [])
			.Select(caption => new CellVm(this) { Text = caption }));

		// Even an empty or null caption list yields one blank frame, so a signature block is never
		// empty.
		if (Captions.Count == 0)
			Captions.Add(new CellVm(this));
	}

	public override string KindKey => "BlockSignature";

	/// <summary>Une mention par cadre ; AddCaption n'en ajoute que jusqu'à deux.</summary>
	public new ObservableCollection<CellVm> Captions { get; }

	public void AddCaption()
	{
		// Only the manual add is capped at two; the constructor accepts any number of captions.
		if (Captions.Count < 2)
			Captions.Add(new CellVm(this));
	}

	public override DocumentBlock ToBlock() =>
		new SignatureBlock([.. Captions.Select(caption => caption.Text)]);
}
