/*
 * Starts an HttpListener on a free loopback port that serves one device's metrics, and writes its
 * URL into the application settings as [TERA] BaseURL. WelsaliaManager is then run against it:
 * polling fills watches, a watch write goes out as a PATCH and is read back, and restarting
 * monitoring is checked to leave one polling loop. The metrics dictionary, the patched list and
 * the reads counter are shared between the listener task and the tests, and every access to them
 * happens under the metrics lock. Separate tests check watch parsing and that an xlsx written by
 * XlsxWriter reads back with MiniExcel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MiniExcelLibs;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObvaVex.Tests.Http
{
    /// <summary>
    /// BaseHttpManager polling and writing through WelsaliaManager/WelsaliaWatch against a loopback portal
    /// holding the metrics of one remote device; ExcelUtils writing a real xlsx.
    /// </summary>
    [Collection("Workspace")]
    public class HttpManagerTests : IDisposable
    {
        /// <summary>
        /// A unique temporary folder per test instance; it becomes the application data folder the
        /// settings file is written into.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly Dictionary<string, object> metrics = new Dictionary<string, object> { ["@SetPoint"] = 21.5, ["@Fan"] = 3L };
        /// <summary>
        /// Codes received by PATCH, in arrival order, appended by the listener task under the
        /// metrics lock.
        /// </summary>
        private readonly List<string> patched = new List<string>();
        /// <summary>The polls of the metrics (GET .../metrics?codes=) served.</summary>
        private int reads;
        private HttpListener listener;

        public void Dispose()
        {
            listener?.Close();
        }

        /// <summary>Serves GET .../metrics?codes=, GET and PATCH .../metrics/{code} on a free loopback port and points [TERA] BaseURL at it.</summary>
        private void StartPortal()
        {
            // Binding a TcpListener to port 0 gets a free port from the OS. It is stopped straight
            // away so HttpListener can take the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string baseUrl = $"http://127.0.0.1:{port}/";
            listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContextAsync throws once Dispose closes the listener, and the loop then
                    // ends quietly.
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    string path = ctx.Request.Url.AbsolutePath;
                    object answer = null;
                    // Each request is handled under the metrics lock, which the tests also take
                    // when they read or reset reads.
                    lock (metrics)
                    {
                        if (path == "/plants/P1/devices/D1/metrics" && ctx.Request.HttpMethod == "GET")
                        {
                            reads++;
                            // codes is a comma-separated list, and unknown codes are dropped
                            // rather than failing. For example, codes=@SetPoint,@X answers only
                            // @SetPoint with 21.5.
                            var codes = ctx.Request.QueryString["codes"].Split(',');
                            answer = new { metrics = codes.Where(metrics.ContainsKey).Select(c => new { code = c, value = metrics[c] }) };
                        }
                        else if (path.StartsWith("/plants/P1/devices/D1/metrics/"))
                        {
                            // The code is the last path segment, unescaped, so %40Fan becomes
                            // @Fan.
                            string code = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
                            if (ctx.Request.HttpMethod == "PATCH")
                            {
                                var body = JObject.Parse(new StreamReader(ctx.Request.InputStream).ReadToEnd());
                                // ToObject<object> keeps the JSON type: an integer 5 is stored as
                                // long, so the next poll serves @Fan as 5.
                                metrics[code] = body["value"].ToObject<object>();
                                patched.Add(code);
                                answer = new { };
                            }
                            else if (metrics.ContainsKey(code))
                            {
                                answer = new { value = metrics[code] };
                            }
                        }
                    }

                    // Unmatched paths, and GETs of unknown codes, leave answer null and get 404
                    // with an empty body; everything else gets 200 with JSON.
                    ctx.Response.StatusCode = answer == null ? 404 : 200;
                    byte[] bytes = Encoding.UTF8.GetBytes(answer == null ? "" : JsonConvert.SerializeObject(answer));
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });

            CommissioningConstants.ApplicationDataDir = Path.Combine(dir, "app");
            Directory.CreateDirectory(CommissioningConstants.ApplicationDataDir);
            // ApplicationDataDir is set and created before ApplicationSettingsPath is read. The
            // INI-style text points [TERA] BaseURL at the loopback listener.
            File.WriteAllText(WorkspacePathsProvider.ApplicationSettingsPath, $"[TERA]\r\nBaseURL={baseUrl}\r\n");
        }

        [Fact]
        public void WelsaliaManager_PollsValuesIntoWatches_AndWritesQueuedValues()
        {
            StartPortal();
            var manager = new WelsaliaManager("token", "tenant", "P1", "D1");
            var setPoint = new WelsaliaWatch(manager, new ParameterInfo { Name = "SetPoint", DataKind = DataKind.LREAL });
            var fan = new WelsaliaWatch(manager, new ParameterInfo { Name = "Fan", DataKind = DataKind.LINT });

            var first = new ManualResetEventSlim();
            // The handler is attached before monitoring starts, so the first completed poll cannot
            // be missed.
            manager.FirstMonitoringCompleted += (s, e) => first.Set();
            // MonitoringEnabled is static and shared with the other tests; the finally block
            // switches it back off.
            BaseHttpManager.MonitoringEnabled = true;
            manager.StartMonitoring();
            try
            {
                Assert.True(first.Wait(10000));
                Assert.True(setPoint.Read(out ValueUnion sp));
                Assert.Equal(21.5, sp.LREAL);
                Assert.True(fan.Read(out ValueUnion f));
                Assert.Equal(3L, f.LINT);

                // The workspace writes through Parameter.Watch, a Watch
                Watch watch = fan;
                // The write goes through the Watch base type, as the workspace does. The new value
                // shows up only after a later poll, so the loop waits up to 10 s for 5.
                Assert.True(watch.Write(new ValueUnion { LINT = 5 }));
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (DateTime.UtcNow < deadline && !(fan.Read(out f) && f.LINT == 5))
                {
                    Thread.Sleep(50);
                }

                // Confirms the value went out as a PATCH of '@Fan', not just into the watch.
                Assert.Contains("@Fan", patched);
                Assert.Equal(5L, f.LINT);
            }
            finally
            {
                manager.StopMonitoring();
                BaseHttpManager.MonitoringEnabled = false;
            }
        }

        [Fact]
        public void WelsaliaManager_MonitoringStartedAgain_PollsWithOneLoopOnly()
        {
            StartPortal();
            var manager = new WelsaliaManager("token", "tenant", "P1", "D1");
            // the watch adds its metric to the polls
            _ = new WelsaliaWatch(manager, new ParameterInfo { Name = "SetPoint", DataKind = DataKind.LREAL });

            var first = new ManualResetEventSlim();
            manager.FirstMonitoringCompleted += (s, e) => first.Set();
            BaseHttpManager.MonitoringEnabled = true;
            manager.StartMonitoring();
            try
            {
                Assert.True(first.Wait(10000));
                // StartMonitoring is called again on a running manager. reads is reset under the
                // lock only after that, so only polls from then on count.
                manager.StartMonitoring();
                lock (metrics)
                    reads = 0;
                // If both loops kept polling side by side they would reach roughly twice the
                // single-loop count in this window, above the range's top of 8.
                Thread.Sleep(3000);

                // one loop polls at most every 500 ms (7 polls in 3 s), the stopped one at most once more
                lock (metrics)
                    Assert.InRange(reads, 1, 8);
            }
            finally
            {
                manager.StopMonitoring();
                BaseHttpManager.MonitoringEnabled = false;
            }
        }

        [Fact]
        public void Watches_ParseTheKindsTheConnectionPagesGiveTheirParameters()
        {
            // the remote plants page makes INT and REAL metrics, the c.pCO page BOOLEAN tags
            var metric = new WelsaliaWatch(new WelsaliaManager("token", "tenant", "P1", "D1"), new ParameterInfo { Name = "SetPoint", DataKind = DataKind.REAL });
            // TryParse turns 21.5 into a REAL union. 21.5 is exact as a float, so the comparison
            // with 21.5f holds.
            Assert.True(metric.TryParse(21.5, out ValueUnion? real));
            Assert.Equal(21.5f, real.Value.REAL);

            var tag = new ObvaVex.Commissioning.Mobile.Pgdx.PgdxWatch(new ObvaVex.Commissioning.Mobile.Pgdx.PgdxManager("token", "localhost"), new ParameterInfo { Name = "Alarm", DataKind = DataKind.BOOLEAN });
            // The BOOLEAN kind is parsed into the union's BOOL member.
            Assert.True(tag.TryParse(true, out ValueUnion? on));
            Assert.True(on.Value.BOOL);
        }

        [Fact]
        public void XlsxWriter_WritesRealWorkbook_ThatReadsBack()
        {
            string file = Path.Combine(dir, "logs.xlsx");
            // The first row is the header, starting with a single-space cell; the later rows are
            // timestamped values.
            XlsxWriter.WriteEntries(file, new[]
            {
                new[] { " ", "T1 - Supply", "T2" },
                new[] { "2026-01-01 10:00", "20.5", "18" },
                new[] { "2026-01-01 10:01", "20.7", "18.2" },
            });

            // MiniExcel.Query without a header flag returns each row as a dictionary keyed by
            // column letter. The header row therefore counts as a row, giving 3.
            var rows = MiniExcel.Query(file).Cast<IDictionary<string, object>>().ToList();
            Assert.Equal(3, rows.Count);
            Assert.Equal("T1 - Supply", rows[0]["B"]?.ToString());
            Assert.Equal("2026-01-01 10:00", rows[1]["A"]?.ToString());
            Assert.Equal("20.7", rows[2]["B"]?.ToString());
        }
    }
}
