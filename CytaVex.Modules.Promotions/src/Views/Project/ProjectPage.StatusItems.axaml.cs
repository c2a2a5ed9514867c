/*
 * Builds in code the panel and item template for a list of ProjectStatus values on the project
 * page. Each item is a borderless, transparent button that runs the enclosing UserControl's
 * SelectStatusCommand with its own status as the parameter. Inside the button, a chip border and a
 * small dot get style classes through equality bindings against each status, and a text block
 * shows the localized status. Resource values pass through Apply, which binds them when they are
 * bindings and sets them otherwise.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Enums;

namespace CytaVex.Modules.Promotions.Views.Project
{
	public partial class ProjectPage : Avalonia.ReactiveUI.ReactiveUserControl<CytaVex.Modules.Promotions.ViewModels.Project.ProjectViewModel>
	{
		private ITemplate<Panel> CreateStatusItemsPanel() => new FuncTemplate<Panel>(BuildStatusItemsPanel);

		/// <summary>
		/// Both template arguments are ignored, because every binding inside the item resolves
		/// against the item's DataContext, which is the ProjectStatus.
		/// </summary>
		private IDataTemplate CreateStatusItemTemplate() => new FuncDataTemplate<ProjectStatus>((_, _) => BuildStatusItem());

		private Panel BuildStatusItemsPanel()
		{
			return new StackPanel { Spacing = 0 };
		}

		private Control BuildStatusItem()
		{
			var button = new Button
			{
				BorderThickness = new Thickness(0),
				Width = 100,
				Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
			};
			button.Classes.Add("NoScale");
			button.Classes.Add("NoPadding");
			// The item's DataContext is a status, not the view model, so the command is read from
			// the nearest UserControl ancestor's DataContext.
			button.Bind(Button.CommandProperty, new Binding("DataContext.SelectStatusCommand")
			{
				RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
			});
			// A path-less Binding yields the DataContext itself, so the clicked status becomes the
			// command parameter.
			button.Bind(Button.CommandParameterProperty, new Binding());

			var chip = new Border
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Center,
				Height = 27
			};
			button.Content = chip;
			// Each class is on only while the equality converter matches its status, so a
			// Completed item carries IsCompleted and none of the other three.
			chip.BindClass("IsInProgress", StatusItemIs(ProjectStatus.InProgress), null);
			chip.BindClass("IsCompleted", StatusItemIs(ProjectStatus.Completed), null);
			chip.BindClass("IsArchived", StatusItemIs(ProjectStatus.Archived), null);
			chip.BindClass("IsRetarded", StatusItemIs(ProjectStatus.Retarded), null);

			var content = new StackPanel { Orientation = Orientation.Horizontal };
			chip.Child = content;
			Apply(content, Layoutable.MarginProperty, this.FindResource("GapComfortableX"));

			var dot = new Border
			{
				Height = 7,
				Width = 7,
				Opacity = 0.9,
				VerticalAlignment = VerticalAlignment.Center
			};
			content.Children.Add(dot);
			Apply(dot, Border.CornerRadiusProperty, this.FindResource("CornerRadiusCircle"));
			Apply(dot, Layoutable.MarginProperty, this.FindResource("GapDefaultRight"));
			dot.BindClass("IsInProgressForDot", StatusItemIs(ProjectStatus.InProgress), null);
			dot.BindClass("IsCompletedForDot", StatusItemIs(ProjectStatus.Completed), null);
			dot.BindClass("IsArchivedForDot", StatusItemIs(ProjectStatus.Archived), null);
			dot.BindClass("IsRetardedForDot", StatusItemIs(ProjectStatus.Retarded), null);

			var label = new TextBlock
			{
				Margin = new Thickness(0)
			};
			content.Children.Add(label);
			label.Classes.Add("BodyStrong");
			// The empty Binding makes the status value itself the localization input, and
			// ProvideValue gets a TargetProvider that names the label and its Text property.
			var localized = new LanguageLocalizeExtension(new Binding());
			Apply(label, TextBlock.TextProperty, localized.ProvideValue(new TargetProvider(label, TextBlock.TextProperty)));
			label.VerticalAlignment = VerticalAlignment.Center;
			label.TextAlignment = TextAlignment.Center;
			label.HorizontalAlignment = HorizontalAlignment.Center;

			return button;
		}

		private Binding StatusItemIs(ProjectStatus status)
		{
			// Binding "." passes the whole item to the converter, which compares it with the
			// status given as ConverterParameter.
			return new Binding(".")
			{
				Converter = this.FindResource("EqualityConverter") as IValueConverter,
				ConverterParameter = status
			};
		}

		/// <summary>
		/// Lets one call handle resources that come back either as bindings or as plain values.
		/// </summary>
		private static void Apply(AvaloniaObject target, AvaloniaProperty property, object value)
		{
			if (value is IBinding binding)
			{
				target.Bind(property, binding);
			}
			else
			{
				target.SetValue(property, value);
			}
		}

		/// <summary>
		/// Minimal service provider that lets a markup extension be used from code by telling it
		/// which object and property it targets.
		/// </summary>
		private sealed class TargetProvider : IServiceProvider, IProvideValueTarget
		{
			public TargetProvider(object targetObject, object targetProperty)
			{
				TargetObject = targetObject;
				TargetProperty = targetProperty;
			}

			public object TargetObject { get; }

			public object TargetProperty { get; }

			public object GetService(Type serviceType)
			{
				// Returns itself when asked for IServiceProvider or IProvideValueTarget, and null
				// for any other service type.
				return serviceType.IsInstanceOfType(this) ? this : null;
			}
		}
	}
}
