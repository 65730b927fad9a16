/*
 * Stores user options as XML in a folder under local application data, which the constructor
 * creates. Load copies fields from a freshly deserialized copy into this instance, and Save writes
 * the XML and reports success.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using F = Oscilloscope.Gui.Properties.Resources;

namespace SelbeNex.Helpers
{
	[XmlRoot]
	public class UserSettings
	{
		private readonly string mPath;

		[XmlElement] public bool CheckAppUpdates = true;
		[XmlElement] public string Language = "ru-RU";
		/// <summary>
		/// Folder holding the installers (setup_v1.2-b3.exe) the update check looks for.
		/// </summary>
		[XmlElement] public string UpdateFolder = "";

		public UserSettings()
		{
			var lad = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			mPath = Path.Combine(lad, "Vektor", "SelbeNex", F.AppSettingsFileName);

			var folder = Path.GetDirectoryName(mPath);
			if (!string.IsNullOrEmpty(mPath) && !Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
		}

		public void Load()
		{
			// A missing or unreadable file is ignored, and the defaults stay.
			try
			{
				var serializer = new XmlSerializer(GetType());
				using (var stream = new FileStream(mPath, FileMode.Open))
				{
					if (serializer.Deserialize(stream) is UserSettings us)
					{
						// Only public fields are copied, so mPath keeps this instance's value.
						// Fields absent from the file keep their initial values.
						var fields = GetType().GetFields();
						foreach (var field in fields)
						{
							field.SetValue(this, field.GetValue(us));
						}
					}
				}
			}
			catch{ }
		}

		public bool Save()
		{
			try
			{
				var serializer = new XmlSerializer(GetType());
				using (var stream = new MemoryStream())
				{
					var ns = new XmlSerializerNamespaces();
					// The empty prefix mapping drops the default xsi and xsd namespace
					// declarations from the root element.
					ns.Add("", "");
					serializer.Serialize(stream, this, ns);
					System.IO.File.WriteAllBytes(mPath, stream.ToArray());
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
