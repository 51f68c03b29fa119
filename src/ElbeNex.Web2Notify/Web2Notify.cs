/*
 * Runs a GTK tray icon with a menu and, on a second thread, an HTTP listener bound to localhost.
 * The listener serves an embedded JavaScript file for /script paths, and for /bridge paths it
 * turns a JSON query parameter into a JsonRequest and registers, notifies or revokes for the
 * page's "domain" parameter. The apps list is shared between the server thread and the GTK
 * handlers; the server-side handlers lock it. Bridge calls wait until NotifyManager is
 * initialized, either from the saved class name or through the notifier selection window.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using Gtk;

using ElbeNex.PluginServices;
using ElbeNex.Web2Notify.Library;

namespace ElbeNex.Web2Notify
{
	class Executable {
	
		StatusIcon icon;
		Menu menu;
		Thread thr;

		private string[] prefixes = new string[] { "http://localhost:9887/script/", "http://localhost:9887/script.js/", "http://localhost:9887/bridge/" };
		private bool isRunning = true;
		private HttpListener listener;
		/// <summary>
		/// One entry per domain; its handle and stored alerts are what exit, revoke and notifier
		/// changes act on.
		/// </summary>
		private List<RegisteredApp> apps = new List<RegisteredApp>();
		
		static void Main(string[] args)
		{
			new Executable().init();
		}

		void icon_PopupMenu (object o, Gtk.PopupMenuArgs args)
		{
			icon.PresentMenu(menu, (uint)args.Args [0], (uint)args.Args [1]);
		}
	
		public void init() {
			Application.Init ();
			
			menu = new Menu();
			ImageMenuItem exitItem = new ImageMenuItem("Exit");
			Image exitImage = new Gtk.Image (Stock.Quit, IconSize.Menu);
			exitItem.Image  = exitImage;
			exitItem.Activated += new EventHandler(exitItem_Activated);
			
			MenuItem configureItem = new MenuItem("Change Notifier");
			configureItem.Activated += new System.EventHandler(this.changeNotifier_Activated);
			
			menu.Append(configureItem);
			menu.Append(new SeparatorMenuItem());
			menu.Append(exitItem);
			menu.ShowAll();
			
			icon = new StatusIcon("web2notify.ico");		
			icon.Tooltip = "Web2Notify";
			icon.PopupMenu += new PopupMenuHandler(icon_PopupMenu);
			icon.Visible = true;
			
			// Uses the class name saved by an earlier selection; if it is empty or no longer
			// loads, the user is asked to pick a notifier.
			string ClassName = Properties.Settings.Default.INotifierClassName;
			if (!string.IsNullOrEmpty(ClassName)) {
				try {
					NotifyManager.Init(ClassName);
				} catch (Exception) {
					PresentNotifiers();
				}
			} else {
				PresentNotifiers();
			}
			
			// Create thread for http server
			thr = new Thread(new ThreadStart(serverThread));
			thr.Start();
			
			// Blocks the main thread in the GTK loop until exitItem_Activated calls Quit.
			Gtk.Application.Run();
		}
		
		private void changeNotifier_Activated(object sender, EventArgs e)
		{
			PresentNotifiers();
		}
		
		private void exitItem_Activated(object sender, EventArgs e)
		{
			// kill thread, unregister notifications
			isRunning = false;
			icon.Visible = false;
			
			try {
				// Clearing isRunning alone would not end a server loop that is blocked waiting for
				// the next request, so both are aborted and their errors ignored.
				thr.Abort();
				listener.Abort();
			} catch (Exception) {
			}
			
			foreach (var item in apps) {
				NotifyManager.notifier.Revoke(item.Handler);
			}
			
			Gtk.Application.Quit();
		}

		void serverThread()
		{
			if (prefixes == null || prefixes.Length == 0)
				throw new ArgumentException("prefixes");

			listener = new HttpListener();
			foreach (string s in prefixes) {
				listener.Prefixes.Add (s);
			}
			listener.Start();

			while (isRunning) {
				// Blocks until a request arrives; requests are handled one at a time on this
				// thread.
				HttpListenerContext context = listener.GetContext();
				HttpListenerRequest request = context.Request;
				HttpListenerResponse response = context.Response;

				string responseString = "";
				// Covers both the /script/ and /script.js/ prefixes; any other path gets an empty
				// body.
				if (request.RawUrl.StartsWith("/script")) {
					responseString = GetResource("ElbeNex.Web2Notify.Web2Notify.js");
				} else if (request.RawUrl.StartsWith("/bridge")) {
					// Polls once a second, which also holds back every later request until a
					// notifier has been chosen.
					while (!NotifyManager.isInit) {
						Thread.Sleep(1000);	
					}
				
					JsonSerializer serializer = new JsonSerializer();

					// Unknown JSON fields are skipped, and the converter lets Action be sent as a
					// name in any case.
					serializer.MissingMemberHandling = MissingMemberHandling.Ignore;
					serializer.Converters.Add(new EnumConverter<JsonRequest.eAction>());
					
					JsonRequest req;
					using (var sr = new StringReader(request.QueryString["json"])) {
    				    		using (JsonReader reader = new JsonTextReader(sr)) {
          						req = (JsonRequest)serializer.Deserialize(reader, typeof(JsonRequest));
    				    		}
					}
					
					// RegisterNot and Notify leave the body empty; only RegisterApp and RevokeReg
					// send script back.
					switch (req.Action) {
						case JsonRequest.eAction.RegisterApp:
							responseString = RegisterApp(req, request.QueryString["domain"]);
							break;
						case JsonRequest.eAction.RegisterNot:
							RegisterNotification(req, request.QueryString["domain"]);
							break;
						case JsonRequest.eAction.RevokeReg:
							RevokeRegistration(request.QueryString["domain"]);
							responseString = "ElbeNex.Web2Notify.isRegistered = false;\n";
							break;
						case JsonRequest.eAction.Notify:
							Notify(req, request.QueryString["domain"]);
							break;
					}
				}
				
				// Length is taken from the UTF-8 bytes, not the string length, so multibyte text
				// is counted correctly.
				byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
				response.ContentLength64 = buffer.Length;
				response.ContentType = "application/x-javascript";
				// These headers keep the browser from caching the reply, so each repeated bridge
				// call reaches the server.
				response.Headers.Add(HttpResponseHeader.CacheControl, "no-cache, no-store, max-age=0, must-revalidate");
				response.Headers.Add(HttpResponseHeader.Expires, "Fri, 01 Jan 1990 00:00:00 GMT");
				response.Headers.Add(HttpResponseHeader.Pragma, "no-cache");
				response.Headers.Add(HttpResponseHeader.Server, "Web2Notify");
   				System.IO.Stream output = response.OutputStream;
   				output.Write(buffer,0,buffer.Length);
				output.Close();
        		}
			listener.Stop();
		}

		private string GetResource(string resourceName)
		{
		        Assembly a = Assembly.GetExecutingAssembly();

		        TextReader tr = new StreamReader(a.GetManifestResourceStream(resourceName));
		        string ret = tr.ReadToEnd();
		        tr.Close();
		        return ret;
		}

		/// <summary>
		/// For a domain that is already listed nothing is registered again, yet the script still
		/// reports this request's AppName; a second call with a new name returns the new name while
		/// the notifier keeps the first.
		/// </summary>
		private string RegisterApp(JsonRequest req, string domain)
		{
			lock(apps) {
				if (apps.Where(l => l.Domain == domain).Any()) {
					// Already registered, nothing to do
				} else {
					RegisteredApp app = new RegisteredApp(domain, new AppDefintion(req.AppName, req.IconPath));
					NotifyManager.notifier.RegisterApp(app.Handler, app.AppDef);
					apps.Add(app);
				}
			
				StringBuilder ret = new StringBuilder();
				ret.Append("ElbeNex.Web2Notify.isRegistered = true;\n");
				ret.Append("ElbeNex.Web2Notify.appName = \"");
				ret.Append(req.AppName);
				ret.Append("\";\n");
				return ret.ToString();
			}
		}
		
		private void RegisterNotification(JsonRequest req, string domain)
		{
			lock(apps) {
				RegisteredApp a = apps.Where(l => l.Domain == domain).FirstOrDefault();
				
				if (a == null) {
					// Somehow something went wrong, app needs to get registered
					return;
				}
				
				// Each alert is stored on the app as well as registered, so PresentNotifiers can
				// replay it after a notifier change.
				foreach (var item in req.AlertClasses) {
					if (a != null) {
						a.Alerts.Add(item);
					}
					
					NotifyManager.notifier.RegisterNotification(req.AppName, item);
				}
			}
		}
		
		private void Notify(JsonRequest req, string domain)
		{
			lock(apps) {		
				RegisteredApp a = apps.Where(l => l.Domain == domain).FirstOrDefault();
				
				// A notify for a domain that never registered is dropped silently.
				if (a != null) {
					NotifyManager.notifier.Notify(a.Handler, new NotifyDefintion(req.NotifyTitle, req.NotifyText, req.ClassName, req.IconPath));
				}
			}
		}
		
		private void RevokeRegistration(string domain)
		{
			lock(apps) {
				RegisteredApp a = apps.Where(l => l.Domain == domain).FirstOrDefault();
				
				if (a != null) {
					NotifyManager.notifier.Revoke(a.Handler);
					// Removing the entry lets a later RegisterApp from the same domain register
					// afresh.
					apps.Remove(a);
				}
			}
		}
		
		/// <summary>
		/// Builds a new selection window on each call, listing the plugins found now by their
		/// friendly names.
		/// </summary>
		public void PresentNotifiers()
		{
			Window pluginSelect = new Window("Select notifier");
			VBox vbox = new VBox(false, 5);
			pluginSelect.Add(vbox);
			vbox.BorderWidth = 5;
			
			Label warning = new Label("Please select a notifier");
			vbox.PackStart(warning, true, false, 5);
			
			ComboBox select = ComboBox.NewText();
			List<AvailablePlugin> plugins = NotifyManager.ListNotifiers();
			foreach(var item in plugins) {
				select.AppendText(item.FriendlyName);
			}
			vbox.PackStart(select, true, true, 5);
			
			HBox actions = new HBox();
			
			Button accept = Button.NewWithLabel("Accept");
			accept.Clicked += (a, e) => {
				if (!string.IsNullOrEmpty(select.ActiveText)) {
					// Handles are revoked with the old notifier before Init replaces it; before
					// the first Init this list is empty, because bridge calls wait for
					// initialization.
					foreach (var item in apps) {
						NotifyManager.notifier.Revoke(item.Handler);
					}
				
					string friendlyName = select.ActiveText;
					// Maps the chosen friendly name back to a class name, taking the first plugin
					// with that name.
					string ClassName = plugins.Where(p => p.FriendlyName == friendlyName).Select(y => y.ClassName).FirstOrDefault();
				
					NotifyManager.Init(ClassName);
					Properties.Settings.Default.INotifierClassName = ClassName;
					Properties.Settings.Default.Save();
				
					pluginSelect.HideAll();
					pluginSelect.Destroy();
					
					// Every known app and its stored alerts are registered again with the new
					// notifier, so open pages keep working.
					if (apps.Count > 0) {
						foreach (var item in apps) {
							NotifyManager.notifier.RegisterApp(item.Handler, item.AppDef);
							foreach (var reg in item.Alerts) {
								NotifyManager.notifier.RegisterNotification(item.AppDef.AppName, reg);
							}
						}
					}
				}
			};
			
			actions.PackStart(accept, true, false, 5);
			
			Button cancel = Button.NewWithLabel("Cancel");
			cancel.Clicked += (a, e) => {
				// With no saved notifier the program cannot deliver anything, so cancelling quits
				// it.
				if (string.IsNullOrEmpty(Properties.Settings.Default.INotifierClassName)) {
					exitItem_Activated(null, null);
				} else {
					pluginSelect.HideAll();
					pluginSelect.Destroy();
				}
			};
			actions.PackStart(cancel, true, false, 5);
			
			vbox.PackStart(actions, true, false, 5);
			
			pluginSelect.ShowAll();
		}
	}
}
