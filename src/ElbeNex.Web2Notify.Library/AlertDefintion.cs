using System;

namespace ElbeNex.Web2Notify.Library
{
	// An alert class of an app, as a page sends it in AlertClasses; a Notify names it by ClassName
	public class AlertDefintion {
		/// <summary>
		/// Starts empty, so an unset class is an empty string, not null.
		/// </summary>
		private string _className = "";
		
		public string ClassName {
			get { return _className; }
			set { _className = value; }
		}
	}
}
