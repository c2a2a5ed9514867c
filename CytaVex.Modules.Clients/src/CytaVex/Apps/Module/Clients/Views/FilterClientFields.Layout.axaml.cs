/*
 * Builds the filter panel's control tree in code rather than in markup. The panel is a vertical
 * stack of three searchable select sections, a status combo box and two checkboxes, all bound by
 * path strings to the data context. BuildLayout creates the sections through CreateSelectSection,
 * which derives every binding path from its item and items names and registers each toggle button
 * in one shared NameScope. That scope is attached to the control and completed only after all
 * sections exist. Resources are either read once through FindStaticResource or followed live
 * through BindResource, and SetLocalized runs the localization extension by hand, with ValueTarget
 * as its service provider.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CytaVex.Apps.MVVM.Extensions;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Apps.Module.Clients.Views;

public partial class FilterClientFields : UserControl
{
	private void BuildLayout()
	{
		// One scope is shared by all three sections, so the derived toggle names must differ:
		// GroupsToggleButton, ProfessionsToggleButton and TagsToggleButton.
		var nameScope = new NameScope();

		var root = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch };
		root.SetValue(StackPanel.SpacingProperty, FindStaticResource("GapComfortable"));
		Content = root;

		// With item "Group" and items "Groups", the section binds to IsGroupsPopupOpen,
		// IsThereSelectedGroup, SelectedGroup.Name, UnselectGroupCommand, SearchGroupText,
		// IsGroupSearching and SearchedGroups.
		root.Children.Add(CreateSelectSection(nameScope, "ContactGroup", "SelectAGroup", "Group", "Groups",
			new FuncTemplate<Panel?>(CreateGroupsItemsPanel),
			new FuncDataTemplate<object>((_, _) => CreateGroupItem())));

		root.Children.Add(CreateSelectSection(nameScope, "Profession", "SelectAProfession", "Profession", "Professions",
			new FuncTemplate<Panel?>(CreateProfessionsItemsPanel),
			new FuncDataTemplate<object>((_, _) => CreateProfessionItem())));

		root.Children.Add(CreateSelectSection(nameScope, "Tags", "SelectATag", "Tag", "Tags",
			new FuncTemplate<Panel?>(CreateTagsItemsPanel),
			new FuncDataTemplate<object>((_, _) => CreateTagItem())));

		root.Children.Add(CreateStatusSection());
		root.Children.Add(CreateCheckBox("OnlyMine", "OnlyMyRecords"));
		root.Children.Add(CreateCheckBox("OnlyOverdueFollowUps", "OnlyOverdue"));

		// Every Register call has to come before Complete, which closes the scope to further
		// registrations.
		NameScope.SetNameScope(this, nameScope);
		nameScope.Complete();
	}

	/// <summary>
	/// labelKey and placeholderKey are localization keys. The singular item builds the selection,
	/// search and unselect paths, while the plural items builds the popup flag, the toggle name and
	/// the list source.
	/// </summary>
	private StackPanel CreateSelectSection(NameScope nameScope, string labelKey, string placeholderKey,
		string item, string items, ITemplate<Panel?> itemsPanel, IDataTemplate itemTemplate)
	{
		var section = new StackPanel();
		section.SetValue(StackPanel.SpacingProperty, FindStaticResource("GapTight"));
		section.Children.Add(CreateSectionLabel(labelKey));

		var grid = new Grid();
		section.Children.Add(grid);

		var toggleName = items + "ToggleButton";
		var toggleButton = new ToggleButton { Name = toggleName };
		nameScope.Register(toggleName, toggleButton);
		toggleButton.Classes.Add("NotionSelect");
		toggleButton.Classes.Add("HasLightDarkHoverWithNoScale");
		toggleButton.HorizontalAlignment = HorizontalAlignment.Stretch;
		toggleButton.SetValue(TemplatedControl.PaddingProperty, FindStaticResource("GapDefaultLeft"));
		toggleButton.Margin = new Thickness(0);
		toggleButton.Height = 34;
		BindResource(toggleButton, TemplatedControl.ForegroundProperty, "BlackCloseToBlueBrush");
		// The binding is two-way, so the view model can open or close the popup, and user clicks
		// write back to it.
		toggleButton.Bind(ToggleButton.IsCheckedProperty, new Binding($"Is{items}PopupOpen") { Mode = BindingMode.TwoWay });
		grid.Children.Add(toggleButton);

		var placeholder = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Opacity = 0.75 };
		placeholder.Classes.Add("Body");
		SetLocalized(placeholder, TextBlock.TextProperty, placeholderKey);
		// The leading "!" negates the flag, so the placeholder and the selected name below are
		// never visible at the same time.
		placeholder.Bind(Visual.IsVisibleProperty, new Binding($"!IsThereSelected{item}"));

		var selectedName = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
		selectedName.Classes.Add("Body");
		selectedName.Bind(TextBlock.TextProperty, new Binding($"Selected{item}.Name"));
		selectedName.Bind(Visual.IsVisibleProperty, new Binding($"IsThereSelected{item}"));

		// Both text blocks share one grid cell, and their opposite visibility bindings decide
		// which one shows.
		toggleButton.Content = new Grid { Children = { placeholder, selectedName } };

		// The button sits in the same grid cell as the toggle and is right-aligned over it. A
		// fully transparent background keeps only the circled close icon visible.
		var deselectButton = new Button
		{
			Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
			Padding = new Thickness(0),
			VerticalAlignment = VerticalAlignment.Center,
			HorizontalAlignment = HorizontalAlignment.Right,
		};
		SetLocalized(deselectButton, ToolTip.TipProperty, "Deselect");
		deselectButton.Bind(Visual.IsVisibleProperty, new Binding($"IsThereSelected{item}"));
		deselectButton.SetValue(Layoutable.MarginProperty, FindStaticResource("GapDefaultRight"));
		deselectButton.Bind(Button.CommandProperty, new Binding($"Unselect{item}Command"));

		var closeBorder = new Border();
		closeBorder.SetValue(Border.BorderThicknessProperty, FindStaticResource("BorderThin"));
		closeBorder.SetValue(Border.CornerRadiusProperty, FindStaticResource("CornerRadiusCircle"));
		BindResource(closeBorder, Border.BorderBrushProperty, "BlackBorderBrush");

		var closeIconBox = new Viewbox { Height = 6 };
		closeIconBox.SetValue(Layoutable.MarginProperty, FindStaticResource("GapTightAll"));

		var closeIcon = new Path { Stretch = Stretch.Uniform };
		closeIcon.SetValue(Path.DataProperty, FindStaticResource("CloseIcon"));
		BindResource(closeIcon, Shape.FillProperty, "BlackVeryCloseToBlueBrush");

		closeIconBox.Child = closeIcon;
		closeBorder.Child = closeIconBox;
		deselectButton.Content = closeBorder;
		grid.Children.Add(deselectButton);

		var popup = new Popup
		{
			Placement = PlacementMode.BottomEdgeAlignedLeft,
			IsLightDismissEnabled = true,
			PlacementTarget = toggleButton,
		};
		// Closing the popup by light dismiss unchecks the toggle through this two-way link. That
		// change then flows back through the toggle's own binding to Is{items}PopupOpen.
		popup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { Source = toggleButton, Mode = BindingMode.TwoWay });
		grid.Children.Add(popup);

		var popupBorder = new Border { MaxHeight = 385 };
		popupBorder.Classes.Add("PopupBorder");
		// The popup takes the toggle's rendered width, so the list lines up exactly under the
		// button.
		popupBorder.Bind(Layoutable.WidthProperty, new Binding("Bounds.Width") { Source = toggleButton });
		popup.Child = popupBorder;

		// Row 0 sizes to the search box. Row 1 gets whatever is left under the border's MaxHeight
		// of 385 and scrolls within it.
		var popupGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
		popupGrid.SetValue(Layoutable.MarginProperty, FindStaticResource("GapTightY"));
		popupBorder.Child = popupGrid;

		var searchGrid = new Grid
		{
			HorizontalAlignment = HorizontalAlignment.Stretch,
			Margin = new Thickness(4, 4, 4, 8),
		};
		Grid.SetRow(searchGrid, 0);
		popupGrid.Children.Add(searchGrid);

		// A ZIndex of 100 draws the icon above the text box, which is added later to the same cell
		// and would otherwise cover it.
		var searchIconBox = new Viewbox
		{
			Height = 16,
			HorizontalAlignment = HorizontalAlignment.Left,
			VerticalAlignment = VerticalAlignment.Center,
			ZIndex = 100,
		};
		searchIconBox.SetValue(Layoutable.MarginProperty, FindStaticResource("GapComfortableLeft"));

		var searchIcon = new Path { Stretch = Stretch.Uniform };
		searchIcon.SetValue(Path.DataProperty, FindStaticResource("SearchIcon"));
		BindResource(searchIcon, Shape.FillProperty, "GrayForegroundBrush2");
		searchIconBox.Child = searchIcon;
		searchGrid.Children.Add(searchIconBox);

		// The spinner shows only while Is{item}Searching is true and sits at the right end of the
		// search box.
		var loadingBox = new Viewbox
		{
			Height = 15,
			HorizontalAlignment = HorizontalAlignment.Right,
			VerticalAlignment = VerticalAlignment.Center,
			ZIndex = 100,
		};
		loadingBox.Bind(Visual.IsVisibleProperty, new Binding($"Is{item}Searching"));
		loadingBox.Classes.Add("CircularRotateLoading");
		loadingBox.SetValue(Layoutable.MarginProperty, FindStaticResource("GapComfortableRight"));
		searchGrid.Children.Add(loadingBox);

		var searchBox = new TextBox
		{
			HorizontalAlignment = HorizontalAlignment.Stretch,
			VerticalAlignment = VerticalAlignment.Stretch,
			VerticalContentAlignment = VerticalAlignment.Center,
		};
		searchBox.Bind(TextBox.TextProperty, new Binding($"Search{item}Text"));
		searchBox.Classes.Add("HasIconOnLeftAndRight");
		SetLocalized(searchBox, TextBox.WatermarkProperty, "SearchHere");
		searchGrid.Children.Add(searchBox);

		// With horizontal scrolling disabled, the items are measured to the popup's width instead
		// of growing sideways.
		var scrollViewer = new ScrollViewer
		{
			HorizontalAlignment = HorizontalAlignment.Stretch,
			HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
		};
		Grid.SetRow(scrollViewer, 1);
		scrollViewer.Classes.Add("SmallBar");
		scrollViewer.SetValue(Layoutable.MarginProperty, FindStaticResource("GapGroupBottom"));
		popupGrid.Children.Add(scrollViewer);

		// The panel layout and per-item visuals come from the caller, so the three sections differ
		// only in these templates and their paths.
		var itemsControl = new ItemsControl
		{
			HorizontalAlignment = HorizontalAlignment.Stretch,
			ItemsPanel = itemsPanel,
			ItemTemplate = itemTemplate,
		};
		itemsControl.Bind(ItemsControl.ItemsSourceProperty, new Binding($"Searched{items}"));
		scrollViewer.Content = itemsControl;

		return section;
	}

	private StackPanel CreateStatusSection()
	{
		var section = new StackPanel();
		section.SetValue(StackPanel.SpacingProperty, FindStaticResource("GapTight"));
		section.Children.Add(CreateSectionLabel("Status"));

		// The placeholder text appears while SelectedStatus is null, and each entry is built by
		// CreateStatusItem.
		var statusComboBox = new ComboBox
		{
			HorizontalAlignment = HorizontalAlignment.Stretch,
			ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateStatusItem()),
		};
		SetLocalized(statusComboBox, ComboBox.PlaceholderTextProperty, "AllStatuses");
		statusComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("Statuses"));
		statusComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedStatus"));
		section.Children.Add(statusComboBox);

		return section;
	}

	private static TextBlock CreateSectionLabel(string key)
	{
		var label = new TextBlock();
		SetLocalized(label, TextBlock.TextProperty, key);
		label.Classes.Add("PopupSectionLabel");
		return label;
	}

	private static CheckBox CreateCheckBox(string isCheckedPath, string contentKey)
	{
		var checkBox = new CheckBox();
		checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding(isCheckedPath));
		SetLocalized(checkBox, ContentControl.ContentProperty, contentKey);
		return checkBox;
	}

	/// <summary>
	/// Searches this control's resources and its ancestors first, then the application's. The value
	/// is read once, so later theme changes are not seen, and a missing key throws instead of
	/// returning null, which makes the error show up while the layout is built.
	/// </summary>
	private object? FindStaticResource(string key)
	{
		if (this.TryFindResource(key, out var value))
			return value;

		if (Application.Current is { } application && application.TryFindResource(key, out value))
			return value;

		throw new KeyNotFoundException($"Static resource '{key}' not found.");
	}

	/// <summary>
	/// The dynamic resource acts as a binding, so the property updates when the resource changes,
	/// for example on a theme switch.
	/// </summary>
	private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
	{
		target.Bind(property, new DynamicResourceExtension(key));
	}

	/// <summary>
	/// The extension may return either a binding, which keeps the text updating, or a plain value.
	/// Each kind is applied in the only way that fits it.
	/// </summary>
	private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key)
	{
		var value = new LanguageLocalizeExtension(key).ProvideValue(new ValueTarget(target, property));
		if (value is IBinding binding)
			target.Bind(property, binding);
		else
			target.SetValue(property, value);
	}

	/// <summary>
	/// A minimal service provider that gives the localization extension the target object and
	/// property it expects from the XAML loader.
	/// </summary>
	private sealed class ValueTarget : IServiceProvider, IProvideValueTarget
	{
		public ValueTarget(object targetObject, object targetProperty)
		{
			TargetObject = targetObject;
			TargetProperty = targetProperty;
		}

		public object TargetObject { get; }

		public object TargetProperty { get; }

		/// <summary>
		/// Answers only for types this class implements, such as IProvideValueTarget, and returns
		/// null for any other service.
		/// </summary>
		public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
	}
}
