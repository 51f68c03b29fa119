/*
 * Keeps the apps and alert classes that callers register, and turns each Notify for a registered
 * handler into a libnotify notification that is shown and then released. Apps are keyed by
 * handler, but alert classes are keyed by app name. Notify and Revoke therefore go through the
 * app's AppName to reach its classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ElbeNex.Web2Notify.Library;

namespace ElbeNex.Web2Notify
{
	// Shows notifications through the desktop's freedesktop notification server, with libnotify
	[DisplayName("libnotify (freedesktop notifications)")]
	public class LibNotifyNotifier : INotifier {
		private const string LibNotify = "libnotify.so.4";
		
		[DllImport(LibNotify)]
		private static extern bool notify_init(string appName);
		[DllImport(LibNotify)]
		private static extern IntPtr notify_notification_new(string summary, string body, string icon);
		[DllImport(LibNotify)]
		private static extern void notify_notification_set_app_name(IntPtr notification, string appName);
		[DllImport(LibNotify)]
		private static extern void notify_notification_set_category(IntPtr notification, string category);
		[DllImport(LibNotify)]
		private static extern bool notify_notification_show(IntPtr notification, IntPtr error);
		[DllImport("libgobject-2.0.so.0")]
		private static extern void g_object_unref(IntPtr obj);
		
		/// <summary>
		/// Apps by the handler they were registered with; registering the same handler again
		/// replaces the earlier entry.
		/// </summary>
		private Dictionary<IntPtr, AppDefintion> _apps = new Dictionary<IntPtr, AppDefintion>();
		/// <summary>
		/// Alert class names for each app name, in registration order; duplicates are kept.
		/// </summary>
		private Dictionary<string, List<string>> _alertClasses = new Dictionary<string, List<string>>();
		
		public LibNotifyNotifier()
		{
			// The library is set up once per instance, before any Notify creates a notification.
			notify_init("Web2Notify");
		}
		
		public void RegisterApp(IntPtr handler, AppDefintion appDef)
		{
			_apps[handler] = appDef;
		}
		
		public void RegisterNotification(string appName, AlertDefintion alertDef)
		{
			if (!_alertClasses.ContainsKey(appName))
				_alertClasses[appName] = new List<string>();
			
			_alertClasses[appName].Add(alertDef.ClassName);
		}
		
		public void Notify(IntPtr handler, NotifyDefintion notifyDef)
		{
			AppDefintion app;
			if (!_apps.TryGetValue(handler, out app))
				return;
			
			// A null or empty icon path on the notification falls back to the app's icon.
			string icon = string.IsNullOrEmpty(notifyDef.IconPath) ? app.IconPath : notifyDef.IconPath;
			IntPtr notification = notify_notification_new(notifyDef.Title, notifyDef.Text, icon);
			notify_notification_set_app_name(notification, app.AppName);
			
			// Only an alert class that the app registered becomes the notification's category
			List<string> classes;
			if (_alertClasses.TryGetValue(app.AppName, out classes) && classes.Contains(notifyDef.ClassName))
				notify_notification_set_category(notification, notifyDef.ClassName);
			
			notify_notification_show(notification, IntPtr.Zero);
			// Drops this code's reference to the notification object once the show call has
			// returned.
			g_object_unref(notification);
		}
		
		public void Revoke(IntPtr handler)
		{
			AppDefintion app;
			if (_apps.TryGetValue(handler, out app)) {
				// Classes are keyed by app name, so another handler registered with the same
				// AppName loses them too.
				_alertClasses.Remove(app.AppName);
				_apps.Remove(handler);
			}
		}
	}
}
