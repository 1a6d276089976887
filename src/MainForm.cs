using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using Kyozy.MiniblinkNet;
using VALLEMEX.socket;

namespace VALLEMEX
{
    /// <summary>
    /// Main window: hosts the web page, binds the page's webToApp to Command and points the device
    /// link at the address in the settings.
    /// </summary>
    class MainForm : Form
    {
        internal WebView webView;

        public MainForm()
        {
            Text = "VALLEMEX";
            // Created here first, before any worker thread can reach it.
            ConnectTool connectTool = ConnectTool.GetConnectTool();
            webView = new WebView();
            webView.Bind(this);
            webView.BindFunction("webToApp", Command.HandWebToMcuCmds);
            connectTool.Init(ConfigurationManager.AppSettings["ip"], Convert.ToInt32(ConfigurationManager.AppSettings["port"]));
            connectTool.setWebView(webView, this);
            webView.LoadFile(Path.Combine(Application.StartupPath, "web", "index.html"));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops the socket reader, so the process can end.
            Command.disConnectMcu();
            base.OnFormClosed(e);
        }
    }
}
