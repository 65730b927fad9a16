// Stands in for Xceed.Wpf.AvalonDock.Layout.Serialization.XmlLayoutSerializer (not served): saves and restores the stand-in's layout as XML.
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
	public class XmlLayoutSerializer
	{
		private readonly DockingManager mManager;

		public XmlLayoutSerializer(DockingManager manager)
		{
			mManager = manager;
		}

		public void Serialize(string filePath) => mManager.SaveLayout().Save(filePath);

		public void Deserialize(string filePath) => mManager.LoadLayout(XDocument.Load(filePath).Root);
	}
}
