// Stands in for Xceed.Wpf.AvalonDock.DockingManager (not served): documents as tabs, tool panes stacked in a side column.
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml.Linq;
using Xceed.Wpf.AvalonDock.Controls;

namespace Xceed.Wpf.AvalonDock
{
	/// <summary>
	/// A plain Grid in this stub: documents in one TabControl, tool panes stacked in one column
	/// behind a splitter, with no floating, dragging or docking as AvalonDock's DockingManager has.
	/// </summary>
	public class DockingManager : Grid
	{
		public static readonly DependencyProperty DocumentsSourceProperty =
			DependencyProperty.Register(nameof(DocumentsSource), typeof(IEnumerable), typeof(DockingManager));
		public static readonly DependencyProperty AnchorablesSourceProperty =
			DependencyProperty.Register(nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager));
		public static readonly DependencyProperty ActiveContentProperty =
			DependencyProperty.Register(nameof(ActiveContent), typeof(object), typeof(DockingManager),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DockingManager)d).OnActiveContentChanged()));

		private readonly DocumentPane mDocuments = new DocumentPane();
		private readonly AnchorablePane mAnchorables = new AnchorablePane();
		private readonly GridSplitter mSplitter = new GridSplitter { Width = 4, HorizontalAlignment = HorizontalAlignment.Stretch, ResizeBehavior = GridResizeBehavior.PreviousAndNext };
		private GridLength mSideWidth = new GridLength(350);

		public DockingManager()
		{
			ColumnDefinitions.Add(new ColumnDefinition());
			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			ColumnDefinitions.Add(new ColumnDefinition { Width = mSideWidth });
			SetColumn(mSplitter, 1);
			SetColumn(mAnchorables, 2);
			Children.Add(mDocuments);
			Children.Add(mSplitter);
			Children.Add(mAnchorables);
			mDocuments.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(DocumentsSource)) { Source = this });
			mAnchorables.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(AnchorablesSource)) { Source = this });
			mDocuments.SelectionChanged += (s, e) =>
			{
				if (e.OriginalSource == mDocuments)
					SetCurrentValue(ActiveContentProperty, mDocuments.SelectedItem);
			};
		}

		public IEnumerable DocumentsSource
		{
			get => (IEnumerable)GetValue(DocumentsSourceProperty);
			set => SetValue(DocumentsSourceProperty, value);
		}

		public IEnumerable AnchorablesSource
		{
			get => (IEnumerable)GetValue(AnchorablesSourceProperty);
			set => SetValue(AnchorablesSourceProperty, value);
		}

		/// <summary>
		/// The selected document. Tool panes never become active content here.
		/// </summary>
		public object ActiveContent
		{
			get => GetValue(ActiveContentProperty);
			set => SetValue(ActiveContentProperty, value);
		}

		private void OnActiveContentChanged()
		{
			if (ActiveContent == null || mDocuments.Items.Contains(ActiveContent))
				mDocuments.SelectedItem = ActiveContent;
		}

		/// <summary>
		/// Hides the side column while no tool pane is shown and gives it back its width after.
		/// </summary>
		internal void UpdateSideColumn()
		{
			var column = ColumnDefinitions[2];
			bool anyVisible = mAnchorables.Items.Cast<object>()
				.Any(i => (mAnchorables.ItemContainerGenerator.ContainerFromItem(i) as UIElement)?.Visibility == Visibility.Visible);
			if (column.Width.Value > 0)
				mSideWidth = column.Width;
			column.Width = anyVisible ? mSideWidth : new GridLength(0);
			mSplitter.Visibility = anyVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Only the side column width and each tool pane's visibility are saved, not the layout
		/// tree that AvalonDock writes.
		/// </summary>
		internal XElement SaveLayout()
		{
			UpdateSideColumn();
			return new XElement("LayoutRoot", new XAttribute("SideWidth", mSideWidth.Value),
				mAnchorables.Items.Cast<object>().Select(i => mAnchorables.ItemContainerGenerator.ContainerFromItem(i)).OfType<LayoutAnchorableItem>()
					.Select(c => new XElement("LayoutAnchorable", new XAttribute("ContentId", c.ContentId ?? ""), new XAttribute("IsVisible", c.Visibility == Visibility.Visible))));
		}

		internal void LoadLayout(XElement root)
		{
			if (!IsLoaded)
			{
				RoutedEventHandler onLoaded = null;
				onLoaded = (s, e) => { Loaded -= onLoaded; LoadLayout(root); };
				Loaded += onLoaded;
				return;
			}
			mSideWidth = new GridLength((double)root.Attribute("SideWidth"));
			ColumnDefinitions[2].Width = mSideWidth;
			foreach (var c in mAnchorables.Items.Cast<object>().Select(i => mAnchorables.ItemContainerGenerator.ContainerFromItem(i)).OfType<LayoutAnchorableItem>())
			{
				var saved = root.Elements("LayoutAnchorable").FirstOrDefault(x => (string)x.Attribute("ContentId") == c.ContentId);
				if (saved != null)
					c.SetCurrentValue(VisibilityProperty, (bool)saved.Attribute("IsVisible") ? Visibility.Visible : Visibility.Collapsed);
			}
			UpdateSideColumn();
		}

		private class DocumentPane : TabControl
		{
			protected override DependencyObject GetContainerForItemOverride() => new LayoutDocumentItem();
			protected override bool IsItemItsOwnContainerOverride(object item) => item is LayoutDocumentItem;
		}

		private class AnchorablePane : ItemsControl
		{
			public AnchorablePane()
			{
				var panel = new FrameworkElementFactory(typeof(UniformGrid));
				panel.SetValue(UniformGrid.ColumnsProperty, 1);
				ItemsPanel = new ItemsPanelTemplate(panel);
			}

			protected override DependencyObject GetContainerForItemOverride() => new LayoutAnchorableItem();
			protected override bool IsItemItsOwnContainerOverride(object item) => item is LayoutAnchorableItem;
		}
	}
}
