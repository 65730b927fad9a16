// Stands in for Notifications.Wpf.Controls.Notification (not served): a closable toast holding any content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Notifications.Wpf.Controls
{
	[TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
	public class Notification : ContentControl
	{
		private const string TemplateXaml =
			"<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='ContentControl'>" +
			"<Border Background='WhiteSmoke' BorderBrush='Gray' BorderThickness='1' Padding='8' Margin='4'><DockPanel>" +
			"<Button x:Name='PART_CloseButton' DockPanel.Dock='Right' VerticalAlignment='Top' Content='×' Padding='3,0'/>" +
			"<ContentPresenter/></DockPanel></Border></ControlTemplate>";

		public Notification()
		{
			Template = (ControlTemplate)XamlReader.Parse(TemplateXaml);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			if (GetTemplateChild("PART_CloseButton") is Button closeButton)
				closeButton.Click += (s, e) => Close();
		}

		/// <summary>
		/// Takes the toast out of its area.
		/// </summary>
		public void Close()
		{
			(Parent as Panel)?.Children.Remove(this);
		}
	}
}
