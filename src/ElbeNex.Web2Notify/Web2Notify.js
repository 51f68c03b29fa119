// Web2Notify client: a page includes it with <script src="http://localhost:9887/script/"></script>
var ElbeNex = ElbeNex || {};

ElbeNex.Web2Notify = {
	isRegistered: false,
	appName: "",
	requests: [],
	sending: false,

	// Sends the requests to the bridge one by one, in the order the page made them;
	// the bridge answers JavaScript, so each goes as a <script> element
	send: function (request) {
		this.requests.push(request);
		if (!this.sending)
			this.next();
	},

	next: function () {
		var request = this.requests.shift();
		this.sending = request !== undefined;
		if (!this.sending)
			return;

		if (request.AppName === undefined)
			request.AppName = this.appName;

		var script = document.createElement("script");
		script.src = "http://localhost:9887/bridge/?json=" + encodeURIComponent(JSON.stringify(request)) + "&domain=" + encodeURIComponent(location.host);
		script.onload = script.onerror = function () {
			script.parentNode.removeChild(script);
			ElbeNex.Web2Notify.next();
		};
		document.getElementsByTagName("head")[0].appendChild(script);
	},

	registerApp: function (appName, iconPath) {
		this.send({ Action: "RegisterApp", AppName: appName, IconPath: iconPath || "" });
	},

	// alertClasses: [{ ClassName: "..." }, ...]
	registerNotifications: function (alertClasses) {
		this.send({ Action: "RegisterNot", AlertClasses: alertClasses });
	},

	notify: function (className, title, text, iconPath) {
		this.send({ Action: "Notify", ClassName: className || "", NotifyTitle: title, NotifyText: text, IconPath: iconPath || "" });
	},

	revoke: function () {
		this.send({ Action: "RevokeReg" });
	}
};
