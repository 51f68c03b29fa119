/*
 * Keeps the one active notifier plugin for the whole process. ListNotifiers scans the current
 * working directory for INotifier plugins, Init creates the plugin whose class name matches, and
 * the notifier getter refuses access until an Init call has succeeded. Init can be called again
 * later to swap the notifier.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using ElbeNex.PluginServices;
using ElbeNex.Web2Notify.Library;

namespace ElbeNex.Web2Notify
{
	public static class NotifyManager {
		
		private static bool _init = false;
		private static INotifier _notifier;
		
		public static bool isInit {
			get {
				return _init;
			}
		}
		public static void Init(string ClassName)
		{
			List<AvailablePlugin> plugins = ListNotifiers();
			AvailablePlugin plugin = plugins.Where(p => p.ClassName == ClassName).FirstOrDefault();
			
			try {
				// Any failure to create the instance is rethrown as ArgumentException, so callers
				// need to catch only one kind of error.
				_notifier = (INotifier)PluginManager.CreateInstance(plugin);
			} catch (Exception ex) {
				throw new ArgumentException("ClassName could not be found", ex);
			}
			
			// Reached only after a successful cast and assignment, so a failed later Init leaves
			// the previous notifier and flag in place.
			_init = true;
		}
		
		public static INotifier notifier {
			get {
				if (!_init)
					throw new InvalidOperationException("NotifyManager.Init() should be ran first");
				
				return _notifier;
			}
		}
		
		public static List<AvailablePlugin> ListNotifiers()
		{
			string startupPath = Directory.GetCurrentDirectory();
			List<AvailablePlugin> plugins = PluginManager.FindPlugins(startupPath, "INotifier");
			return plugins;
		}
	}
}
