/*
 * Calls two pieces of daemon code directly in the test process instead of over HTTP: the scheduled
 * maintenance job, run with a null job context, and rdrd.Program's private handler for unhandled
 * exceptions, reached through reflection. The maintenance test seeds sessions in the database and
 * log files on disk on both sides of the 30 day limit and checks which survive; the crash test
 * puts the collector under stubs first on PATH and reads what it wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using rdrd.DAL;
using rdrd.Scheduler;
using Xunit;
using zenmerio.rdr.domain.models;

namespace rdrd.Tests
{
    /// <summary>
    /// The nightly maintenance and the crash report handed to the collector
    /// </summary>
    [Collection("daemon")]
    public class MaintenanceTests
    {
        public MaintenanceTests(Daemon daemon)
        {
        }

        [Fact]
        public void Maintenance_deletes_sessions_and_logs_older_than_the_retained_days()
        {
            var cutoff = DateTime.Today.AddDays(-30);
            int[] ids;
            using (var context = new RdrContext())
            {
                // Sessions one second before the cutoff, exactly at it, and now; the cutoff is
                // midnight 30 days ago.
                var sessions = new[] { cutoff.AddSeconds(-1), cutoff, DateTime.Now }.Select(t => new job_session { job_id = 4242, start_time = t }).ToArray();
                context.job_sessions.AddRange(sessions);
                context.SaveChanges();
                ids = sessions.Select(s => s.id).ToArray();
            }
            var logs = Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "logs"));
            File.WriteAllText(Path.Combine(logs.FullName, "old.log"), "old");
            // old.log is 30 days and one minute old and new.log 29 days, one on each side of the
            // limit for files.
            File.SetLastWriteTime(Path.Combine(logs.FullName, "old.log"), DateTime.Now.AddDays(-30).AddMinutes(-1));
            File.WriteAllText(Path.Combine(logs.FullName, "new.log"), "new");
            File.SetLastWriteTime(Path.Combine(logs.FullName, "new.log"), DateTime.Now.AddDays(-29));

            new ScheduledMaintenance().Execute(null).Wait();

            using (var context = new RdrContext())
                Assert.Equal(ids.Skip(1), context.job_sessions.Where(s => ids.Contains(s.id)).OrderBy(s => s.id).Select(s => s.id));
            Assert.False(File.Exists(Path.Combine(logs.FullName, "old.log")));
            Assert.True(File.Exists(Path.Combine(logs.FullName, "new.log")));
        }

        [Fact]
        public void An_unhandled_exception_is_handed_to_the_collector()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries to the folder that holds stubs/elkcollect.
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "elkcollect")))
                root = root.Parent;
            var output = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("ELKCOLLECT_OUT", output);
            // PATH is prefixed with the stubs folder, joined with the Unix separator ':', so
            // elkcollect is found there first; ELKCOLLECT_OUT names the temp file the test then
            // reads.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root.FullName, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));

            var handler = typeof(Startup).Assembly.GetType("rdrd.Program").GetMethod("CurrentDomain_UnhandledException", BindingFlags.Static | BindingFlags.NonPublic);
            handler.Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new InvalidOperationException("daemon crashed"), true) });
            // The output is polled up to 40 times at 250 ms, 10 seconds in all, until it contains
            // a "module" key.
            for (int i = 0; i < 40 && !File.ReadAllText(output).Contains("\"module\""); i++)
                Thread.Sleep(250);

            var collected = File.ReadAllText(output);
            Assert.StartsWith("rdr_exception", collected);
            Assert.Contains("daemon crashed", collected);
            Assert.Contains("\"module\":\"rdrd\"", collected);
        }
    }
}
