using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Modules.Purchases.Views;

/// <summary>
/// Row templates that the code-built views take from this assembly's template markup
/// (a UserControl file without x:Class). The template's content is taken out of its
/// UserControl, so <c>$parent[UserControl]</c> in the markup reaches the hosting view.
/// </summary>
internal static class XamlRowTemplates
{
    public static Control Load(string file, int? childIndex = null)
    {
        var holder = (UserControl)AvaloniaXamlLoader.Load(new Uri($"avares://CytaVex.Modules.Purchases/src/Views/{file}"));
        var content = (Control)holder.Content!;
        holder.Content = null;
        if (childIndex is not int index)
            return content;

        var panel = (Panel)content;
        var child = panel.Children[index];
        panel.Children.RemoveAt(index);
        return child;
    }
}
