/*
 * Holds one request from the browser bridge, read from the "json" query parameter; with opt-in
 * serialization only the members marked [JsonProperty] are read or written. Action picks the
 * handler in the server loop: AppName and IconPath feed app registration, AlertClasses feed alert
 * registration, and NotifyTitle, NotifyText, ClassName and IconPath feed a notification.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ElbeNex.Web2Notify.Library;

namespace ElbeNex.Web2Notify
{
	[JsonObject(MemberSerialization.OptIn)]
	class JsonRequest {
		public enum eAction {
			RegisterApp,
			RegisterNot,
			RevokeReg,
			Notify
		}
		
		/// <summary>
		/// Members absent from the JSON keep these defaults, so a request with no action is treated
		/// as RegisterApp and the strings start empty rather than null.
		/// </summary>
		private eAction _action = eAction.RegisterApp;
		
		[JsonProperty()]
		public eAction Action {
			get { return _action; }
			set { _action = value; }
		}
		
		private string _appName = "";
		
		[JsonProperty()]
		public string AppName {
			get { return _appName; }
			set { _appName = value; }
		}
		
		private string _iconPath = "";
		
		[JsonProperty()]
		public string IconPath {
			get { return _iconPath; }
			set { _iconPath = value; }
		}
		
		private string _className = "";
		
		[JsonProperty()]
		public string ClassName {
			get { return _className; }
			set { _className = value; }
		}
		
		private string _notifyTitle = "";
	
		[JsonProperty()]
		public string NotifyTitle {
			get { return _notifyTitle; }
			set { _notifyTitle = value; }
		}
		
		private string _notifyText = "";
	
		[JsonProperty()]
		public string NotifyText {
			get { return _notifyText; }
			set { _notifyText = value; }
		}
		
		private List<AlertDefintion> _alertClasses = new List<AlertDefintion>();
		
		[JsonProperty()]
		public List<AlertDefintion> AlertClasses {
			get { return _alertClasses; }
			set { _alertClasses = value; }
		}
	}
}
