/*
 * Runs the program in-process and drives its HTTP bridge on localhost port 9887 with JSON actions.
 * Results are checked by reading the Notify calls that dbus-monitor prints from the session bus.
 * One ProgramFixture is shared by every test in the class, so registrations made in one test
 * remain for the others. Each test therefore uses its own domain. Shown polls the captured text
 * for a title, and absence is proven by waiting for a later marker notification.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace ElbeNex.Web2Notify
{
	// Starts the program as Main does, from its output folder with the libnotify notifier as the saved choice,
	// and watches the session bus for the notifications it sends
	public class ProgramFixture : IDisposable {
		/// <summary>
		/// Everything dbus-monitor prints, one line per output line. It is written on the
		/// output-reader thread, so every access locks it.
		/// </summary>
		public readonly StringBuilder Bus = new StringBuilder();
		private Process _monitor;
		
		public ProgramFixture()
		{
			// Before the program starts, the current directory moves from the test binary's folder
			// three levels up into bin, so relative paths resolve there.
			Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../bin"));
			Properties.Settings.Default.INotifierClassName = "ElbeNex.Web2Notify.LibNotifyNotifier";
			
			// The match rule limits monitoring to Notify calls on the notifications interface.
			_monitor = Process.Start(new ProcessStartInfo("dbus-monitor", "\"interface='org.freedesktop.Notifications',member='Notify'\"") {
				UseShellExecute = false, RedirectStandardOutput = true
			});
			_monitor.OutputDataReceived += (o, e) => { lock (Bus) Bus.AppendLine(e.Data); };
			_monitor.BeginOutputReadLine();
			
			// Runs on a background thread so the constructor can go on polling and the thread does
			// not keep the test process alive.
			new Thread(() => new Executable().init()) { IsBackground = true }.Start();
			// Waits up to 100 × 100 ms, about 10 s, until the monitor has printed NameLost and the
			// bridge answers a RegisterApp, which also registers the marker app. If time runs out,
			// the constructor returns anyway.
			for (int i = 0; i < 100 && !(BusText().Contains("NameLost") && MarkerRegistered()); i++)
				Thread.Sleep(100);
		}
		
		public void Dispose()
		{
			_monitor.Kill();
		}
		
		public string BusText()
		{
			lock (Bus) return Bus.ToString();
		}
		
		public string Bridge(string domain, string json)
		{
			// A GET request with the JSON escaped into the query and the domain appended
			// unescaped. A non-success answer raises WebException.
			return new WebClient().DownloadString("http://localhost:9887/bridge/?json=" + Uri.EscapeDataString(json) + "&domain=" + domain);
		}
		
		public string RegisterApp(string domain, string appName)
		{
			return Bridge(domain, "{\"Action\":\"RegisterApp\",\"AppName\":\"" + appName + "\",\"IconPath\":\"\"}");
		}
		
		// Once it answers, the program runs; the marker app is the one AssertNotShown notifies from
		private bool MarkerRegistered()
		{
			try {
				RegisterApp("marker.test", "Marker");
				return true;
			} catch (WebException) {
				return false;
			}
		}
	}
	
	public class BridgeTests : IClassFixture<ProgramFixture> {
		private ProgramFixture _program;
		
		public BridgeTests(ProgramFixture program)
		{
			_program = program;
		}
		
		private void Notify(string domain, string className, string title)
		{
			_program.Bridge(domain, "{\"Action\":\"Notify\",\"ClassName\":\"" + className + "\",\"NotifyTitle\":\"" + title + "\",\"NotifyText\":\"" + title + " text\"}");
		}
		
		// The Notify call on the bus that shows title
		private string Shown(string title)
		{
			for (int i = 0; i < 50; i++) {
				string bus = _program.BusText();
				int at = bus.IndexOf("string \"" + title + "\"");
				if (at >= 0) {
					// Cuts from the nearest earlier method call header to the next one, or to the
					// end, so asserts see only that call's arguments. It retries for up to 50 ×
					// 100 ms.
					int start = bus.LastIndexOf("method call", at);
					int end = bus.IndexOf("method call", at);
					return bus.Substring(start, (end < 0 ? bus.Length : end) - start);
				}
				Thread.Sleep(100);
			}
			throw new Exception("No notification shows " + title);
		}
		
		// The bridge takes requests in turn: once a later notification is shown, title would have been
		private void AssertNotShown(string title)
		{
			// A fresh GUID title cannot match any earlier notification.
			string marker = Guid.NewGuid().ToString();
			Notify("marker.test", "", marker);
			Shown(marker);
			Assert.DoesNotContain(title, _program.BusText());
		}
		
		[Fact]
		public void ScriptServesTheClient()
		{
			string script = new WebClient().DownloadString("http://localhost:9887/script/");
			
			Assert.Contains("ElbeNex.Web2Notify = {", script);
			Assert.Contains("registerApp: function (appName, iconPath)", script);
		}
		
		[Fact]
		public void RegisterAppAnswersTheRegistration()
		{
			string answer = _program.RegisterApp("answer.test", "Answer App");
			
			Assert.Contains("ElbeNex.Web2Notify.isRegistered = true;", answer);
			Assert.Contains("ElbeNex.Web2Notify.appName = \"Answer App\";", answer);
		}
		
		[Fact]
		public void NotifyShowsTitleTextAndAppName()
		{
			_program.RegisterApp("notify.test", "Notify App");
			Notify("notify.test", "", "Notify title");
			
			string shown = Shown("Notify title");
			Assert.Contains("string \"Notify App\"", shown);
			Assert.Contains("string \"Notify title text\"", shown);
		}
		
		[Fact]
		public void RegisteredAlertClassesBecomeTheCategory()
		{
			_program.RegisterApp("alert.test", "Alert App");
			_program.Bridge("alert.test", "{\"Action\":\"RegisterNot\",\"AppName\":\"Alert App\",\"AlertClasses\":[{\"ClassName\":\"news\"}]}");
			Notify("alert.test", "news", "Alert news");
			Notify("alert.test", "sports", "Alert sports");
			
			Assert.Contains("string \"news\"", Shown("Alert news"));
			// The unregistered class sports must set no category hint.
			Assert.DoesNotContain("category", Shown("Alert sports"));
		}
		
		[Fact]
		public void SecondRegisterAppFromADomainRegistersNothingNew()
		{
			_program.RegisterApp("twice.test", "First App");
			_program.RegisterApp("twice.test", "Second App");
			Notify("twice.test", "", "Twice");
			
			Assert.Contains("string \"First App\"", Shown("Twice"));
			// Second App appears nowhere on the bus, so the second registration did not replace
			// the first.
			Assert.DoesNotContain("Second App", _program.BusText());
		}
		
		[Fact]
		public void NotifyFromAnUnregisteredDomainShowsNothing()
		{
			Notify("stranger.test", "", "Stranger");
			
			AssertNotShown("Stranger");
		}
		
		[Fact]
		public void RevokeRegThenNotifyShowsNothing()
		{
			_program.RegisterApp("revoke.test", "Revoke App");
			string answer = _program.Bridge("revoke.test", "{\"Action\":\"RevokeReg\"}");
			Notify("revoke.test", "", "Revoked");
			
			Assert.Contains("ElbeNex.Web2Notify.isRegistered = false;", answer);
			AssertNotShown("Revoked");
		}
		
		[Fact]
		public void InitThrowsForAClassNameThatNoPluginHas()
		{
			// Called directly, not through the bridge; an unknown class name is expected to raise
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => NotifyManager.Init("ElbeNex.Web2Notify.NoSuchNotifier"));
		}
	}
}
