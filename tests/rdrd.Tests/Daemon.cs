/*
 * Provides one running daemon for every test class in the "daemon" collection: the constructor
 * rebuilds the PostgreSQL schema through RdrContext, seeds it, starts rdrd on a thread of the test
 * process and waits for its API, and Dispose stops it. Tests talk to it through Send, Text and
 * Json, which block on HttpClient, and Sessions reads job sessions straight from the database.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using rdrd.DAL;
using Xunit;
using zenmerio.rdr.domain.models;

namespace rdrd.Tests
{
    /// <summary>
    /// Runs the daemon's own Main on an empty database, with one enabled and one disabled
    /// scheduled job stored before it starts; "api/jobs/exit" stops it at the end.
    /// </summary>
    public class Daemon : IDisposable
    {
        /// <summary>
        /// The daemon's API is expected on the fixed port 8085 of this host.
        /// </summary>
        public readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://localhost:8085/") };
        public readonly Thread Main;

        public Daemon()
        {
            using (var context = new RdrContext())
            {
                // Dropping and recreating the public schema removes every table, so Migrate builds
                // them from scratch and each run starts from an empty database.
                context.Database.ExecuteSqlRaw("DROP SCHEMA public CASCADE; CREATE SCHEMA public;");
                context.Database.Migrate();
                var profile = NewProfile("seed");
                context.profiles.Add(profile);
                context.SaveChanges();
                // Explicit ids 7 and 8, which ApiTests looks for among the scheduler's triggers.
                foreach (var (id, enabled) in new[] { (7, true), (8, false) })
                    context.jobs.Add(new job { id = id, name = "seeded" + id, is_enabled = enabled, profile_id = profile.id, schedule = new schedule { days_of_week = "*", start_time = DateTime.Today.AddHours(1) } });
                context.SaveChanges();
            }

            // Executed as the domain's entry assembly, as "mono rdrd.exe" runs it
            Main = new Thread(() => AppDomain.CurrentDomain.ExecuteAssemblyByName(typeof(Startup).Assembly.FullName));
            Main.Start();
            // Polls up to 120 times at 500 ms, about a minute; if the API never answers, the
            // constructor returns anyway and the first test call fails.
            for (int i = 0; i < 120 && !Answers(); i++)
                Thread.Sleep(500);
        }

        private bool Answers()
        {
            // Any exception, such as a refused connection while the daemon is starting, counts as
            // not ready.
            try { return Client.GetAsync("api/apptests/").Result.IsSuccessStatusCode; }
            catch (Exception) { return false; }
        }

        public static profile NewProfile(string name) => new profile
        {
            name = name, appliance_network = "a", datastore_name = "d", datastore_ref = "dr", host_name = "h", host_ref = "hr",
            recovery_network_name = "r", recovery_network_ref = "rr", server_id = "s", server_type = zenmerio.rdr.common.ServerType.vmware,
            test_network_name = "t", test_network_ref = "tr", rpo = 60, rto = 10, is_compliance_enabled = true
        };

        public HttpResponseMessage Send(HttpMethod method, string uri, object body = null)
        {
            var request = new HttpRequestMessage(method, uri);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Client.SendAsync(request).Result;
        }

        public string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Parses the body whatever the status code, so a failed call with an empty or non-JSON
        /// body throws here.
        /// </summary>
        public JToken Json(HttpMethod method, string uri, object body = null) => JToken.Parse(Text(Send(method, uri, body)));

        /// <summary>
        /// Creates a profile and an enabled job with one VM, returns the job's id
        /// </summary>
        public int NewJob(string name, object vm = null, object schedule = null)
        {
            var profile = Json(HttpMethod.Post, "api/profile", NewProfile(name + "_profile"));
            // Without a vm argument the job gets one VM with only a name; a null schedule is sent
            // as null.
            var job = Json(HttpMethod.Post, "api/jobs", new { name, is_enabled = true, profile_id = (int)profile["id"], vms = new[] { vm ?? new { name = name + "_vm" } }, schedule });
            return (int)job["id"];
        }

        public job_session[] Sessions(int jobId)
        {
            using (var context = new RdrContext())
                return context.job_sessions.Where(s => s.job_id == jobId).OrderBy(s => s.id).ToArray();
        }

        public void Dispose()
        {
            Send(HttpMethod.Get, "api/jobs/exit");
            // Waits up to 30 seconds for Main to return after the exit call; the scheduler is then
            // stopped from here, since it runs in this same process.
            if (!Main.Join(TimeSpan.FromSeconds(30)))
                throw new Exception("rdrd did not stop on api/jobs/exit");
            rdrd.Scheduler.JobScheduler.StopScheduler();
        }
    }

    /// <summary>
    /// Binds the collection name to the fixture, so xUnit creates one Daemon for all classes marked
    /// [Collection("daemon")], runs their tests one after another and disposes it after the last.
    /// </summary>
    [CollectionDefinition("daemon")]
    public class DaemonCollection : ICollectionFixture<Daemon>
    {
    }
}
