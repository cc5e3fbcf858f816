/*
 * Opens a window whose first showing starts a browser sign-in for the URL in the first argument,
 * then prints each returned query pair, or "cancelled" when the result is null, and closes the
 * window.
 */
using System;
using System.Windows.Forms;
using BrowserAuth;

namespace Example
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var form = new Form { Text = "BrowserAuth example" };
            form.Shown += async (sender, e) =>
            {
                // Passing the form makes it the owner of the sign-in panel.
                var query = await new DefaultBrowserAuthentication(form).Authentication(args[0]);
                if (query == null)
                    Console.WriteLine("cancelled");
                else
                    foreach (string key in query)
                        Console.WriteLine(key + "=" + query[key]);
                form.Close();
            };
            Application.Run(form);
        }
    }
}
