using Avalonia.Controls;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>A record's name drawn as a link; clicking it opens the record (Command or Click).</summary>
public class EntityLink : Button
{
    protected override Type StyleKeyOverride => typeof(EntityLink);
}
