/*
 * Supplies the filter lists' panels and rows from FieldTemplates: groups, professions and tags
 * each get a new StackPanel and a clickable row tied to their own select command, while statuses
 * get a FilterClientNotTags.
 */
using Avalonia.Controls;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class FilterClientFields : UserControl
{
    public FilterClientFields()
    {
        // Loads the XAML layout; named controls exist only after this call.
        InitializeComponent();
    }

    private void InitializeComponent() => BuildLayout();

    /// <summary>
    /// These casts succeed because each panel factory returns a new StackPanel, so the result is
    /// never null.
    /// </summary>
    private static Panel? CreateGroupsItemsPanel() => (Panel)FieldTemplates.CreateGroupsPanel();
    private static Panel? CreateProfessionsItemsPanel() => (Panel)FieldTemplates.CreateProfessionsPanel();
    private static Panel? CreateTagsItemsPanel() => (Panel)FieldTemplates.CreateFieldsPanel();
    private static Control CreateGroupItem() => FieldTemplates.CreateGroupItem();
    private static Control CreateProfessionItem() => FieldTemplates.CreateProfessionItem();
    private static Control CreateTagItem() => FieldTemplates.CreateTagItem();

    /// <summary>A status shows under its localized name.</summary>
    private static Control CreateStatusItem() => new FilterClientNotTags();
}
