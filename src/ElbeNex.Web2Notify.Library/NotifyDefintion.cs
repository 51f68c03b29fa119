/*
 * One notification to show: title, text, alert class name and an optional icon path. All are set
 * by the constructor and read-only afterwards, and nulls passed in stay null.
 */
using System;

namespace ElbeNex.Web2Notify.Library
{
	public class NotifyDefintion {
		private string _title;
		private string _text;
		private string _className;
		private string _iconPath;
		
		public string Title {
			get { return _title; }
		}
		
		public string Text {
			get { return _text; }
		}
		
		public string ClassName {
			get { return _className; }
		}
		
		public string IconPath {
			get { return _iconPath; }
		}
		
		public NotifyDefintion(string title, string text, string className, string iconPath)
		{
			this._title = title;
			this._text = text;
			this._className = className;
			this._iconPath = iconPath;
		}
	}
}
