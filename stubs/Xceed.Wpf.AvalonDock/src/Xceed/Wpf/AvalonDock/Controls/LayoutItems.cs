// Stands in for Xceed.Wpf.AvalonDock.Controls.LayoutDocumentItem/LayoutAnchorableItem (not served): the tab of a document and the box of a tool pane.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Xceed.Wpf.AvalonDock.Controls
{
	/// <summary>
	/// In AvalonDock, LayoutDocumentItem is a LayoutItem tied to a layout model; in this stub it is
	/// the tab itself, with icon, title and close button in its header, and CloseCommand does
	/// nothing until something is bound to it.
	/// </summary>
	public class LayoutDocumentItem : TabItem
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(LayoutDocumentItem));
		public static readonly DependencyProperty ContentIdProperty = DependencyProperty.Register(nameof(ContentId), typeof(string), typeof(LayoutDocumentItem));
		public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(nameof(IconSource), typeof(ImageSource), typeof(LayoutDocumentItem));
		public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(nameof(CloseCommand), typeof(ICommand), typeof(LayoutDocumentItem));

		public LayoutDocumentItem()
		{
			Header = LayoutHeader.Create(this, new Button { Content = "×", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) });
			((Button)((StackPanel)Header).Children[2]).SetBinding(Button.CommandProperty, new Binding(nameof(CloseCommand)) { Source = this });
		}

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public string ContentId { get => (string)GetValue(ContentIdProperty); set => SetValue(ContentIdProperty, value); }
		public ImageSource IconSource { get => (ImageSource)GetValue(IconSourceProperty); set => SetValue(IconSourceProperty, value); }
		public ICommand CloseCommand { get => (ICommand)GetValue(CloseCommandProperty); set => SetValue(CloseCommandProperty, value); }
	}

	/// <summary>
	/// Likewise a GroupBox here rather than a LayoutItem, and hiding it through Visibility resizes
	/// the manager's side column.
	/// </summary>
	public class LayoutAnchorableItem : GroupBox
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(LayoutAnchorableItem));
		public static readonly DependencyProperty ContentIdProperty = DependencyProperty.Register(nameof(ContentId), typeof(string), typeof(LayoutAnchorableItem));
		public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(nameof(IconSource), typeof(ImageSource), typeof(LayoutAnchorableItem));

		public LayoutAnchorableItem()
		{
			Header = LayoutHeader.Create(this);
			Loaded += (s, e) => UpdateSideColumn();
		}

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public string ContentId { get => (string)GetValue(ContentIdProperty); set => SetValue(ContentIdProperty, value); }
		public ImageSource IconSource { get => (ImageSource)GetValue(IconSourceProperty); set => SetValue(IconSourceProperty, value); }

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == VisibilityProperty)
				UpdateSideColumn();
		}

		private void UpdateSideColumn() => (ItemsControl.ItemsControlFromItemContainer(this)?.Parent as DockingManager)?.UpdateSideColumn();
	}

	internal static class LayoutHeader
	{
		/// <summary>
		/// Icon and title of the item, then any extra elements.
		/// </summary>
		public static StackPanel Create(FrameworkElement item, params UIElement[] extra)
		{
			var icon = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
			icon.SetBinding(Image.SourceProperty, new Binding("IconSource") { Source = item });
			var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
			title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = item });
			var header = new StackPanel { Orientation = Orientation.Horizontal, Children = { icon, title } };
			foreach (var e in extra) header.Children.Add(e);
			return header;
		}
	}
}
