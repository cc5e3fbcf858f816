/*
 * Exercises DefaultBrowserAuthentication through one background UI thread. Each test creates an
 * instance and starts Authentication on that thread through OnUi. OpenPanel then waits for the
 * visible AuthInfoPanel. The test plays the browser with a WebClient request, or clicks the
 * panel's cancel button. Result waits for the task so its outcome can be checked. The three cases
 * are a successful redirect, a cancel, and a redirect port already taken.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrowserAuth.Forms;
using DmsNetCommon;
using Xunit;

namespace BrowserAuth.Tests
{
    public class SignInTests
    {
        // One UI thread for the whole run: Mono sends every marshalled call to the first UI thread the process made.
        static readonly Form Owner = StartUiThread();

        /// <summary>
        /// Runs a form's message loop on a new STA background thread and blocks until that form is
        /// shown, so Owner can take BeginInvoke calls; being a background thread, it does not keep
        /// the test process alive.
        /// </summary>
        static Form StartUiThread()
        {
            // Assigned on the UI thread and read only after ready.Wait returns.
            Form form = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                form = new Form();
                form.Shown += (s, e) => ready.Set();
                Application.Run(form);
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return form;
        }

        /// <summary>
        /// Queues the call on Owner's thread and waits at most 10 seconds, so a stuck UI thread
        /// fails the test instead of hanging it; EndInvoke hands back the call's result.
        /// </summary>
        static T OnUi<T>(Func<T> call)
        {
            var pending = Owner.BeginInvoke(call);
            Assert.True(pending.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)), "the UI thread is blocked");
            return (T)Owner.EndInvoke(pending);
        }

        /// <summary>
        /// Polls up to 100 times, 100 ms apart (about 10 seconds), for a visible AuthInfoPanel; the
        /// lookup runs on the UI thread, which owns OpenForms and Visible.
        /// </summary>
        static AuthInfoPanel OpenPanel()
        {
            // The Sleep sits in the increment clause, so it runs only after a miss.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                var panel = OnUi(() => Application.OpenForms.OfType<AuthInfoPanel>().FirstOrDefault(f => f.Visible));
                if (panel != null)
                    return panel;
            }
            throw new TimeoutException("the panel was not shown");
        }

        /// <summary>
        /// A null result stands for the cancelled or failed case.
        /// </summary>
        static NameValueCollection Result(Task<NameValueCollection> task)
        {
            Assert.True(task.Wait(TimeSpan.FromSeconds(10)), "Authentication did not finish");
            return task.Result;
        }

        /// <summary>
        /// Expected texts come from the library's own resources, so they match whatever language it
        /// answers in.
        /// </summary>
        static string Resource(string name)
        {
            return new ResourceManager("BrowserAuth.Properties.Resources", typeof(DefaultBrowserAuthentication).Assembly).GetString(name);
        }

        [Fact]
        public void SignInReturnsTheRedirectsQueryAndAnswersWithTheSuccessPage()
        {
            OnUi(() => new DefaultBrowserAuthentication(Owner)); // an earlier instance: its log file stays the one to write to
            var auth = OnUi(() => new DefaultBrowserAuthentication(Owner));
            // A random state makes both the query and the log line unique to this run.
            string state = Guid.NewGuid().ToString("N");
            var task = OnUi(() => auth.Authentication("https://sign-in.example/authorize?state=" + state));
            OpenPanel();

            // Acts as the browser: this request delivers code and state, and its response body is
            // the page shown to the user.
            string page = new WebClient().DownloadString(auth.RedirectUri + "?code=abc&state=" + state);

            // The expected page is BrowserAuth.html beside the assembly, with its three
            // placeholders filled from resources.
            string template = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(DefaultBrowserAuthentication).Assembly.Location), "BrowserAuth.html"));
            Assert.Equal(template.Replace("{title}", Resource("IDS_DEFBROWSERAUTH_RESP_TITLE"))
                .Replace("{header}", Resource("IDS_DEFBROWSERAUTH_RESP_HEADER"))
                .Replace("{text}", Resource("IDS_DEFBROWSERAUTH_RESP_MSG")), page);
            var query = Result(task);
            Assert.Equal("abc", query["code"]);
            Assert.Equal(state, query["state"]);

            // Listening on the same prefix works only if the finished sign-in let it go; otherwise
            // Start throws.
            var again = new HttpListener { Prefixes = { auth.RedirectUri } };
            again.Start(); // the port was released
            again.Close();
            // FileShare.ReadWrite lets the log be read while its writer may still hold it open.
            using (var log = new StreamReader(new FileStream(LogHelper.LogFile("BrowserAuthCs", null), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("Authentication(https://sign-in.example/authorize?state=" + state + ") start", log.ReadToEnd());
        }

        [Fact]
        public void CancelReturnsNullAndALaterRedirectGetsTheCancelledText()
        {
            var auth = OnUi(() => new DefaultBrowserAuthentication(Owner));
            var task = OnUi(() => auth.Authentication("https://sign-in.example/authorize?state=s2"));
            var panel = OpenPanel();

            OnUi(() => { ((Button)panel.CancelButton).PerformClick(); return 0; });

            Assert.Null(Result(task));
            // Even after cancelling, a late redirect is answered, with the cancelled text as the
            // whole body.
            Assert.Equal(Resource("IDS_DEFBROWSERAUTH_RESP_CANCELLED"), new WebClient().DownloadString(auth.RedirectUri + "?code=late"));
        }

        [Fact]
        public void AListenerThatCannotStartReturnsNull()
        {
            var auth = OnUi(() => new DefaultBrowserAuthentication(Owner));
            // Holding the redirect prefix first stops the instance's own listener from starting.
            var other = new HttpListener();
            other.Prefixes.Add(auth.RedirectUri);
            other.Start();
            try
            {
                Assert.Null(Result(OnUi(() => auth.Authentication("https://sign-in.example/authorize?state=s3"))));
            }
            finally
            {
                // Frees the port even when the assertion fails.
                other.Close();
            }
        }
    }
}
