/*
 * A lazily created single instance that holds app-wide settings and version data.
 */
using System;

namespace SelbeNex.Helpers
{
	public class Singleton
	{
		private static Singleton mInstance;

		public UserSettings Settings;
		public Version AppVersion;
		public string AppName;
		public bool IsProVersion;
		public bool IsCheckUpdate => Settings.CheckAppUpdates && AppVersion.Revision > 0;

		public static Singleton Instance => mInstance ?? (mInstance = new Singleton());

		private Singleton() { }
	}
}
