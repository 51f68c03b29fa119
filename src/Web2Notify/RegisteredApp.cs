/*
 * Records one domain registered through the bridge: its app definition, the alerts registered so
 * far (kept so they can be replayed to a new notifier), and an integer handle the notifier uses to
 * identify the app. All constructors chain into the three-argument one, which copies any given
 * alerts into a new list.
 */
using System;
using System.Collections.Generic;
using ElbeNex.Web2Notify.Library;

namespace ElbeNex.Web2Notify
{
	class RegisteredApp {
		private AppDefintion _appDef;
		private List<AlertDefintion> _alerts;
		private string _domain;
		private IntPtr _handler;
		
		public String Domain {
			get { return _domain; }
			set { _domain = value; }
		}
		
		public List<AlertDefintion> Alerts {
			get { return _alerts; }
			set { _alerts = value; }
		}
		
		public AppDefintion AppDef {
			get { return _appDef; }
			set { _appDef = value; }
		}
		
		public IntPtr Handler {
			get { return _handler; }
		}
		
		private RegisteredApp()
		{
		}
		
		public RegisteredApp(String Domain)
			: this(Domain, new AppDefintion(), null)
		{
		}
		
		public RegisteredApp(String Domain, AppDefintion appDef)
			: this(Domain, appDef, null)
		{
		}
		
		public RegisteredApp(String Domain, AppDefintion appDef, AlertDefintion[] alertDefs)
		{
			this._domain = Domain;
			this._appDef = appDef;
			this._alerts = new List<AlertDefintion>();
			
			
			if (alertDefs != null) {
				foreach (var item in alertDefs)
					_alerts.Add(item);
			}
			
			// Computed once from the domain's hash code, so within a process the same domain
			// string yields the same handle, and changing Domain later does not change it.
			_handler = new IntPtr(_domain.GetHashCode());
		}
	}
}
