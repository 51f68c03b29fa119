/*
 * Contract a notifier plugin implements: register apps and alert classes, show notifications,
 * revoke a handler.
 */
using System;

namespace ElbeNex.Web2Notify.Library
{
	public interface INotifier {
		void RegisterApp(IntPtr handler, AppDefintion appDef);
		void RegisterNotification(string appName, AlertDefintion alertDef);
		void Notify(IntPtr handler, NotifyDefintion notifyDef);
		void Revoke(IntPtr handler);
	}
}
