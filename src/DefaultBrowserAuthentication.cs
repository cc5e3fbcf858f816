/*
 * Runs a browser-based sign-in through a loopback redirect. The constructor picks a free local
 * port and fixes a localhost redirect URI for the instance. Authentication appends that URI to the
 * sign-in address, starts an HttpListener on it and opens the system browser. It then races two
 * tasks: one waits for the browser's redirect request, and the other shows a modal panel. UI work
 * in both tasks goes through the SynchronizationContext captured when Authentication starts. A
 * redirect that arrives yields its query string, and any other outcome yields null.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.IO;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Web;
using BrowserAuth.Forms;
using BrowserAuth.Tracer;

namespace BrowserAuth
{
    public class DefaultBrowserAuthentication
    {
        #region Public methods
        public static readonly string assembly_subfolder = "BrowserAuth";

        public DefaultBrowserAuthentication(IWin32Window parent)
        {
            this.Parent = parent;
            // used only for logging; one trace source for all instances, as its file stays open
            if (Log == null)
                Log = new TraceSourceDecorated("BrowserAuthCs", SourceLevels.Verbose, 1);

            try
            {
                // The template is looked up next to the executing assembly. A missing file is
                // turned into an exception so that the catch below builds the fallback page.
                string htmlpath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BrowserAuth.html");
                if (!System.IO.File.Exists(htmlpath))
                    throw new System.IO.FileNotFoundException();
                this.ResponseWebpageContent = System.IO.File.ReadAllText(htmlpath);
                // Only the {title}, {header} and {text} placeholders are filled, each from a
                // resource string.
                this.ResponseWebpageContent = this.ResponseWebpageContent.Replace("{title}", Properties.Resources.IDS_DEFBROWSERAUTH_RESP_TITLE);
                this.ResponseWebpageContent = this.ResponseWebpageContent.Replace("{header}", Properties.Resources.IDS_DEFBROWSERAUTH_RESP_HEADER);
                this.ResponseWebpageContent = this.ResponseWebpageContent.Replace("{text}", Properties.Resources.IDS_DEFBROWSERAUTH_RESP_MSG);
            }
            catch
            {
                // Any failure to find or read the template ends here, so the success page always
                // has some content.
                this.ResponseWebpageContent =
                    "<HTML>" +
                    "<HEAD>" +
                    "<META CHARSET=\"utf-8\" />" +
                    "<TITLE>" + Properties.Resources.IDS_DEFBROWSERAUTH_RESP_TITLE + "</TITLE>" +
                    "</HEAD>" +
                    "<BODY>" +
                    "<H2>" + Properties.Resources.IDS_DEFBROWSERAUTH_RESP_HEADER + "</H2>" +
                    "<P>" + Properties.Resources.IDS_DEFBROWSERAUTH_RESP_MSG + "</P>" +
                    "</BODY>" +
                    "</HTML>";
                Log.TraceData(TraceEventType.Verbose, "DefaultBrowserAuthentication() No default template was found.");
            }

            // This text is sent to the browser instead of the success page when the redirect
            // arrives after the panel has been closed.
            ResponseWebpageContent_Cancelled = Properties.Resources.IDS_DEFBROWSERAUTH_RESP_CANCELLED;

            // The port is chosen once per instance, so every Authentication call on this object
            // uses the same redirect URI.
            int port = GetRandomUnusedPort();
            RedirectUri = string.Format("http://localhost:{0}/", port);

            Log.TraceData(TraceEventType.Verbose, string.Format("DefaultBrowserAuthentication() p:{0}", port));
        }

        public async Task<NameValueCollection> Authentication(string authUri)
        {
            Log.TraceData(TraceEventType.Verbose, "Authentication(" + authUri + ") start");
            // Authentication must be called on a thread with a SynchronizationContext, such as a
            // WinForms UI thread. Both WebServer and UIMessage call Send or Post on this value.
            uiDispatcher = SynchronizationContext.Current;

            authUri = authUri + "&redirect_uri=" + HttpUtility.UrlEncode(RedirectUri);

            HttpListener listener = LaunchListener(RedirectUri);
            // If the listener could not start, no browser is opened and null is returned.
            if (listener != null)
            {
                // Both tasks are created cold and started explicitly. WebServer blocks a pool
                // thread in GetContext, and UIMessage blocks another until the dialog closes.
                Task<NameValueCollection> webServerTask = new Task<NameValueCollection>(() => WebServer(listener, MessagePanel));
                Task uiMessageTask = new Task(() => UIMessage(MessagePanel));
                webServerTask.Start();
                uiMessageTask.Start();

                // The browser opens only after the listener is running, so the redirect cannot
                // arrive before anything is listening.
                LaunchBrowser(authUri);

                await Task.WhenAny(webServerTask, uiMessageTask);
                Log.TraceData(TraceEventType.Verbose, "Authentication one of the tasks were finished.");

                // it means no use click cancel
                if (webServerTask.Status == TaskStatus.RanToCompletion)
                {
                    // WebServer posts a Close to the panel, so this await waits for the modal
                    // dialog to be dismissed before returning.
                    await uiMessageTask;
                    Log.TraceData(TraceEventType.Verbose, "Authentication end. ok");
                    return webServerTask.Result;
                }
            }
            Log.TraceData(TraceEventType.Verbose, "Authentication end. null");
            // Null is returned when the listener failed to start, or when the panel task finished
            // first without a completed listener.
            return null;
        }

        private HttpListener LaunchListener(string redirectUri)
        {
            Log.TraceData(TraceEventType.Verbose, "LaunchListener start - " + redirectUri);
            HttpListener listener;

            try
            {
                listener = new HttpListener();
                Log.TraceData(TraceEventType.Verbose, "LaunchListener() listener created");
                listener.Prefixes.Add(redirectUri);
                Log.TraceData(TraceEventType.Verbose, "LaunchListener() prefix added");
                listener.Start();
                Log.TraceData(TraceEventType.Verbose, "LaunchListener() listener started");
            }
            catch (Exception ex)
            {
                Log.TraceData(TraceEventType.Verbose, "LaunchListener error - " + ex.Message);
                listener = null;
            }

            Log.TraceData(TraceEventType.Verbose, string.Format("LaunchListener end - IsListening={0}", listener != null && listener.IsListening));
            return listener;
        }

        private void LaunchBrowser(string authUri)
        {
            Log.TraceData(TraceEventType.Verbose, "LaunchBrowser start");

            // On Unix the URI is handed to xdg-open in quotes. Elsewhere the shell opens it with
            // the default handler.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", "\"" + authUri + "\"");
            else
                Process.Start(authUri);
        }

        private NameValueCollection WebServer(HttpListener listener, AuthInfoPanel messagePanel)
        {
            Log.TraceData(TraceEventType.Verbose, "WebServer() start");

            // Note: The GetContext method blocks while waiting for a request.
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;

            // Only query keys are logged, not their values.
            Log.TraceData(TraceEventType.Verbose, string.Format("WebServer() has context '{0}'", string.Join(",", request.QueryString.AllKeys)));

            // This web page is shown before dialog will be closed
            HttpListenerResponse response = context.Response;
            bool isPanelVisible = true;
            // Send runs synchronously on the UI thread, so Visible is read there. A panel that is
            // no longer visible means it was closed before the redirect arrived.
            uiDispatcher.Send(_ => { isPanelVisible = messagePanel.Visible; }, null);
            Log.TraceData(TraceEventType.Verbose, string.Format("WebServer() isPanelVisible={0}", isPanelVisible));

            string content = ResponseWebpageContent;
            if (!isPanelVisible)
            {
                content = ResponseWebpageContent_Cancelled;
            }

            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(content);
            response.ContentLength64 = buffer.Length;
            response.KeepAlive = false; // the listener is closed once this response is sent
            System.IO.Stream output = response.OutputStream;
            output.Write(buffer, 0, buffer.Length);
            // The listener is closed after the single response, so only the first request is ever
            // served.
            output.Close();
            listener.Close();
            Log.TraceData(TraceEventType.Verbose, "WebServer() response was sent.");

            // Closing the panel makes ShowDialog return, which lets the Send in UIMessage finish
            // and completes uiMessageTask.
            uiDispatcher.Post(_ => { messagePanel.Close(); }, null);
            Log.TraceData(TraceEventType.Verbose, "WebServer() messagebox was closed.");

            return request.QueryString;
        }

        private void UIMessage(AuthInfoPanel messagePanel)
        {
            // Send blocks this pool thread for as long as the modal dialog is open, so the task
            // ends only when the panel closes.
            uiDispatcher.Send(_ => { messagePanel.ShowDialog(Parent); }, null);
            Log.TraceData(TraceEventType.Verbose, "UIMessage() messagebox is visible.");
        }

        private int GetRandomUnusedPort()
        {
            // Port 0 makes the OS assign a free loopback port. The listener is stopped right away,
            // and only the number is kept.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        #endregion

        #region Private variables

        private SynchronizationContext uiDispatcher;

        private IWin32Window Parent;

        private string ResponseWebpageContent;
        private string ResponseWebpageContent_Cancelled;

        /// <summary>
        /// One panel is created per instance and is shared by the listener task and the dialog
        /// task.
        /// </summary>
        private AuthInfoPanel MessagePanel = new AuthInfoPanel();

        /// <summary>A simple accessor for the trace source.</summary>
        public static TraceSourceDecorated Log;

        #endregion

        /// <summary>
        /// This field is filled in by the constructor and then appended to every sign-in URI.
        /// </summary>
        public string RedirectUri = "";
    }
}
