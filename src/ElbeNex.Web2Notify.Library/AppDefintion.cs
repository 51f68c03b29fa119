/*
 * The app name and icon path an app registers with. Both start empty rather than null, so the
 * parameterless constructor leaves usable strings.
 */
using System;

namespace ElbeNex.Web2Notify.Library
{
	public class AppDefintion {
		private string _appName = "";
		private string _iconPath = "";
		
		public string AppName {
			get { return _appName; }
			set { _appName = value; }
		}
		
		public string IconPath {
			get { return _iconPath; }
			set { _iconPath = value; }
		}
		
		public AppDefintion()
		{
		}
		
		public AppDefintion(string appName, string iconPath)
		{
			this._appName = appName;
			this._iconPath = iconPath;
		}
	}
}
