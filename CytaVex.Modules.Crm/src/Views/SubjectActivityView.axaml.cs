/*
 * Code-behind for an Avalonia user control whose only logic is the constructor loading the layout
 * defined in its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace CytaVex.Apps.Module.Crm.Views;

/// <summary>
/// Activity-Card-UserControl: Notiz-Eingabe (Betreff/Notizen) und paginierte Aktivitätsliste.
/// </summary>
[SuppressMessage("Maintainability", "CA1515", Justification = "Avalonia XAML-Partial-Class muss public sein für DataTemplate-Erreichbarkeit.")]
public partial class SubjectActivityView : UserControl
{
    public SubjectActivityView()
    {
        // Builds the control tree from the matching XAML, so named children exist only after this
        // call.
        InitializeComponent();
    }
}
