/*
 * Runs the example site as one shared xUnit fixture: the constructor finds the repository root,
 * starts the script and blocks until the page answers; Get and PostBack then reuse one HttpClient
 * against it, and Dispose stops the script.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SyroMex.Tests
{
    /// <summary>
    /// Starts the example with the README's start command, talks HTTP to it on 127.0.0.1 and stops it at the end.
    /// </summary>
    public class ExampleSite : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/Default.aspx";
        public string Root = AppContext.BaseDirectory;
        private Process start;
        private HttpClient http = new HttpClient();

        public ExampleSite()
        {
            // Climbs one folder per pass from the test binary; trimming the trailing '/' makes
            // GetDirectoryName return the parent, not the same folder.
            while (!File.Exists(Path.Combine(this.Root, "example", "start")))
                this.Root = Path.GetDirectoryName(this.Root.TrimEnd('/'));
            this.start = Process.Start(new ProcessStartInfo("bash", Path.Combine(this.Root, "example", "start")) { RedirectStandardOutput = true });
            // Output is drained and dropped so a full pipe cannot stall the script.
            this.start.OutputDataReceived += (sender, e) => { };
            this.start.BeginOutputReadLine();
            this.http.Timeout = TimeSpan.FromSeconds(180);
            // Polls each second for up to 300 seconds; the exception filter lets the failure
            // escape once the deadline passes or the script has exited.
            DateTime until = DateTime.Now.AddSeconds(300);
            while (true) {
                try {
                    this.http.GetStringAsync(Url).Wait();
                    return;
                } catch (Exception) when (DateTime.Now < until && !this.start.HasExited) {
                    Thread.Sleep(1000);
                }
            }
        }

        public string Get(string query)
        {
            return this.http.GetStringAsync(Url + query).Result;
        }

        /// <summary>Posts the page back as its form would, with __doPostBack's target and argument and the given fields.</summary>
        public string PostBack(string query, string page, string target, string argument, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Hidden inputs such as __VIEWSTATE are copied back HTML-decoded, as a browser would
            // send them.
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\"[^>]*>")) {
                Match value = Regex.Match(hidden.Value, " value=\"([^\"]*)\"");
                form[Regex.Match(hidden.Value, " name=\"([^\"]*)\"").Groups[1].Value] = System.Net.WebUtility.HtmlDecode(value.Groups[1].Value);
            }
            form["__EVENTTARGET"] = target;
            form["__EVENTARGUMENT"] = argument;
            // fields alternate name and value; a trailing odd name is ignored.
            for (int i = 0; i + 1 < fields.Length; i += 2)
                form[fields[i]] = fields[i + 1];
            HttpResponseMessage response = this.http.PostAsync(Url + query, new FormUrlEncodedContent(form)).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            // SIGTERM goes to the bash process, which then gets up to 20 seconds to exit.
            Process.Start("kill", "-TERM " + this.start.Id).WaitForExit();
            this.start.WaitForExit(20000);
        }
    }

    [CollectionDefinition("example")]
    public class ExampleCollection : ICollectionFixture<ExampleSite>
    {
    }
}
