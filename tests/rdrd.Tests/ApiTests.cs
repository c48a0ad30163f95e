/*
 * Exercises the daemon end to end over HTTP through the shared Daemon fixture, and in places reads
 * the Quartz scheduler of the same process directly through JobScheduler and StdSchedulerFactory.
 * Every test class in the "daemon" collection shares one database and one running daemon, so tests
 * make their own profiles and jobs with distinct names and check them by id, while the app test
 * groups and the seeded jobs 7 and 8 are fixed data. Jobs are mostly made with Daemon.NewJob, and
 * some tests fetch a job and send it back with PUT after dropping its profile.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Quartz;
using Quartz.Impl;
using rdrd.Scheduler;
using Xunit;
using zenmerio.rdr.domain.models;

namespace rdrd.Tests
{
    /// <summary>
    /// Start, app tests, profiles, jobs and sessions through the API of the running daemon
    /// </summary>
    [Collection("daemon")]
    public class ApiTests
    {
        private readonly Daemon _daemon;
        private static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post, Put = HttpMethod.Put, Delete = HttpMethod.Delete;

        public ApiTests(Daemon daemon)
        {
            _daemon = daemon;
        }

        [Fact]
        public void Start_schedules_maintenance_report_and_enabled_jobs()
        {
            // The keys are trigger names: the two fixed tasks appear by name and each scheduled
            // job by its id as a string.
            var triggers = JobScheduler.GetNextRunTime();

            Assert.Contains("MaintenanceRdr", triggers.Keys);
            Assert.Contains("ReportRdr", triggers.Keys);
            // Jobs 7 and 8 were stored by the fixture before the daemon started, with the same
            // daily schedule; only 7 is enabled, so only it is expected to get a trigger at start.
            Assert.Contains("7", triggers.Keys);
            Assert.DoesNotContain("8", triggers.Keys);
        }

        [Fact]
        public void AppTests_are_listed_filtered_by_os_and_found_by_id()
        {
            var groups = _daemon.Json(Get, "api/apptests/");
            // The groups are expected in this order, sorted by name.
            Assert.Equal(new[] { "Databases", "Network", "Services" }, groups.Select(g => (string)g["name"]));

            var linux = _daemon.Json(Get, "api/apptests/os/LINUX");
            Assert.Equal(new[] { "Network", "Services" }, linux.Select(g => (string)g["name"]));
            // Filtering by OS keeps only the groups that have a test for that OS and, inside a
            // group, only those tests, so Services keeps just its Linux test.
            Assert.Equal(new[] { "Linux service running" }, linux[1]["app_tests"].Select(t => (string)t["name"]));

            // The id comes from the unfiltered list, where groups[1] is Network and its first test
            // is expected to be Ping; the lookup by id answers an array.
            var id = (string)groups[1]["app_tests"][0]["id"];
            Assert.Equal("Ping", (string)_daemon.Json(Get, "api/apptests/" + id)[0]["name"]);
            // A well-formed but unknown GUID gives 404 rather than an empty array.
            Assert.Equal(HttpStatusCode.NotFound, _daemon.Send(Get, "api/apptests/" + Guid.NewGuid()).StatusCode);
        }

        [Fact]
        public void Profiles_are_created_checked_updated_and_deleted_when_unused()
        {
            // A created profile is answered with 201 and its stored form, id included, which is
            // later reused as the PUT body.
            var created = _daemon.Send(Post, "api/profile", Daemon.NewProfile("prof_a"));
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var profile = JObject.Parse(_daemon.Text(created));

            // A second profile with the same name gives 500, as does one whose server_type is
            // none, unlike the empty host_ref below, which gives 406 and names the field in the
            // body.
            Assert.Equal(HttpStatusCode.InternalServerError, _daemon.Send(Post, "api/profile", Daemon.NewProfile("prof_a")).StatusCode);
            var none = Daemon.NewProfile("prof_none");
            none.server_type = zenmerio.rdr.common.ServerType.none;
            Assert.Equal(HttpStatusCode.InternalServerError, _daemon.Send(Post, "api/profile", none).StatusCode);
            var empty = Daemon.NewProfile("prof_empty");
            empty.host_ref = "";
            var refused = _daemon.Send(Post, "api/profile", empty);
            Assert.Equal(HttpStatusCode.NotAcceptable, refused.StatusCode);
            Assert.Contains("host_ref", _daemon.Text(refused));

            // Only rpo changes; the whole stored profile goes back in the PUT.
            profile["rpo"] = 99;
            Assert.Equal(HttpStatusCode.OK, _daemon.Send(Put, "api/profile", profile).StatusCode);
            Assert.Equal(99, (int)_daemon.Json(Get, "api/profile/" + profile["id"])["rpo"]);
            Assert.Contains(_daemon.Json(Get, "api/profile"), p => (string)p["name"] == "prof_a");

            // While a job refers to the profile, deleting the profile fails with 500; once that
            // job is deleted the same call gives 200 and the profile is gone.
            var job = _daemon.Json(Post, "api/jobs", new { name = "prof_a_job", profile_id = profile["id"] });
            Assert.Equal(HttpStatusCode.InternalServerError, _daemon.Send(Delete, "api/profile/" + profile["id"]).StatusCode);
            _daemon.Send(Delete, "api/jobs/" + job["id"]);
            Assert.Equal(HttpStatusCode.OK, _daemon.Send(Delete, "api/profile/" + profile["id"]).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, _daemon.Send(Get, "api/profile/" + profile["id"]).StatusCode);
        }

        [Fact]
        public void Jobs_are_created_listed_read_updated_and_deleted()
        {
            // Runs on Monday and Friday from 22:00 to 23:00; the VM carries one IP and one ping
            // test with one parameter, so the nested lists are checked after storing.
            var schedule = new { days_of_week = "Monday,Friday", start_time = DateTime.Today.AddHours(22), end_time = DateTime.Today.AddHours(23) };
            var vm = new { name = "crud_vm", vm_ips = new[] { new { ip_addr = "10.1.1.1" } }, vm_tests = new[] { new { name = "ping", vm_test_params = new[] { new { name = "ip", value = "10.1.1.1" } } } } };
            int first = _daemon.NewJob("crud_1", vm, schedule);
            int second = _daemon.NewJob("crud_2");
            // A session for the second job gives it a last_run_time, while the first job gets a
            // next_run_time from its schedule.
            _daemon.Json(Post, "api/sessions", new { job_id = second, start_time = DateTime.Now, operation = JobOperationType.test });

            var listed = _daemon.Json(Get, "api/jobs");
            Assert.NotNull((string)listed.Single(j => (int)j["id"] == first)["next_run_time"]);
            Assert.NotNull((string)listed.Single(j => (int)j["id"] == second)["last_run_time"]);

            var job = _daemon.Json(Get, "api/jobs/" + first);
            Assert.Equal("10.1.1.1", (string)job["vms"][0]["vm_ips"][0]["ip_addr"]);
            Assert.Equal("10.1.1.1", (string)job["vms"][0]["vm_tests"][0]["vm_test_params"][0]["value"]);

            ((JObject)job).Remove("profile");
            job["name"] = "crud_1_renamed";
            job["vms"][0]["name"] = "crud_vm_renamed";
            Assert.Equal(HttpStatusCode.OK, _daemon.Send(Put, "api/jobs", job).StatusCode);
            var updated = _daemon.Json(Get, "api/jobs/" + first);
            Assert.Equal("crud_1_renamed", (string)updated["name"]);
            Assert.Equal("crud_vm_renamed", (string)updated["vms"][0]["name"]);
            // Renaming the VM through PUT leaves its stored IP list in place.
            Assert.Equal("10.1.1.1", (string)updated["vms"][0]["vm_ips"][0]["ip_addr"]);

            Assert.Equal(HttpStatusCode.OK, _daemon.Send(Delete, "api/jobs/" + first).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, _daemon.Send(Get, "api/jobs/" + first).StatusCode);
            // Deleting crud_1 frees its id, and the next job created is expected to receive it.
            Assert.Equal(first, _daemon.NewJob("crud_3"));

            _daemon.Send(Delete, "api/jobs/" + second);
            // Deleting a job removes its sessions too, checked straight in the database through
            // RdrContext.
            Assert.Empty(_daemon.Sessions(second));
        }

        [Fact]
        public void Enabling_and_disabling_a_job_adds_and_removes_its_schedule()
        {
            // A daily schedule ("*") at 03:00; the job starts enabled, so disabling it has a
            // trigger to remove.
            int id = _daemon.NewJob("toggle", null, new { days_of_week = "*", start_time = DateTime.Today.AddHours(3) });

            _daemon.Send(Get, $"api/jobs/{id}/disable");
            Assert.DoesNotContain(id.ToString(), JobScheduler.GetNextRunTime().Keys);
            var task = _daemon.Json(Get, "api/jobs/scheduledtasks").Single(t => (int)t["JobId"] == id);
            Assert.False((bool)task["Enabled"]);
            // A disabled job keeps its task entry, with Enabled false and no NextRunTime.
            Assert.Null((string)task["NextRunTime"]);
            // Saving the disabled job again must not bring a next run back.
            Assert.Null((string)Saved(id)["NextRunTime"]);

            _daemon.Send(Get, $"api/jobs/{id}/enable");
            task = _daemon.Json(Get, "api/jobs/scheduledtasks").Single(t => (int)t["JobId"] == id);
            Assert.True((bool)task["Enabled"]);
            Assert.NotNull((string)task["NextRunTime"]);
            // The summary is expected to show the start time as 03:00.
            Assert.Contains("03:00", (string)task["Summary"]);
            Assert.NotNull((string)Saved(id)["NextRunTime"]);
        }

        /// <summary>
        /// Round-trips the job through PUT, without its profile, and returns its scheduledtasks
        /// entry, so a test sees the schedule as it stands after an update.
        /// </summary>
        private JToken Saved(int id)
        {
            var job = (JObject)_daemon.Json(Get, "api/jobs/" + id);
            job.Remove("profile");
            Assert.Equal(HttpStatusCode.OK, _daemon.Send(Put, "api/jobs", job).StatusCode);
            return _daemon.Json(Get, "api/jobs/scheduledtasks").Single(t => (int)t["JobId"] == id);
        }

        [Fact]
        public void Interval_schedules_repeat_in_minutes_on_their_days_and_a_day_list_with_no_known_day_schedules_nothing()
        {
            // Every 2 hours on Monday and Tuesday between 08:00 and 18:00.
            int interval = _daemon.NewJob("interval", null, new { days_of_week = "Monday,Tuesday", is_interval = true, interval_unit = zenmerio.rdr.domain.models.IntervalUnit.Hours, interval_value = 2, start_time = DateTime.Today.AddHours(8), end_time = DateTime.Today.AddHours(18) });
            int noDays = _daemon.NewJob("nodays", null, new { days_of_week = "", start_time = DateTime.Today.AddHours(8) });
            int lowerDays = _daemon.NewJob("lowerdays", null, new { days_of_week = "monday", start_time = DateTime.Today.AddHours(8) });

            // The trigger is looked up by the job id on the default Quartz scheduler of this
            // process and is expected to be a daily time interval trigger.
            var trigger = (IDailyTimeIntervalTrigger)new StdSchedulerFactory().GetScheduler().Result.GetTrigger(new TriggerKey(interval.ToString())).Result;
            // The interval is expected in minutes: 2 hours gives 120.
            Assert.Equal(120, trigger.RepeatInterval);
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday }, trigger.DaysOfWeek.OrderBy(d => d));
            Assert.Contains("2 Hours", (string)_daemon.Json(Get, "api/jobs/scheduledtasks").Single(t => (int)t["JobId"] == interval)["Summary"]);
            // An empty day list and a lower-case day name both leave the job without a trigger;
            // "monday" is expected not to match Monday.
            Assert.DoesNotContain(noDays.ToString(), JobScheduler.GetNextRunTime().Keys);
            Assert.DoesNotContain(lowerDays.ToString(), JobScheduler.GetNextRunTime().Keys);
        }

        [Fact]
        public void Status_and_compliance_updates_are_stored_on_the_job_and_its_vms()
        {
            int id = _daemon.NewJob("status");
            var vmId = (int)_daemon.Json(Get, "api/jobs/" + id)["vms"][0]["id"];

            // The status goes in the query as the enum's integer value, and the body lists VM ids
            // with their failover flag.
            _daemon.Send(Put, $"api/jobs/status?jobId={id}&status={(int)JobStatus.Failover}", new[] { new { Id = vmId, IsFailover = true } });
            var rp = new DateTime(2026, 1, 2, 3, 4, 5);
            // The compliance update names the job and its VM by id and sets the VM's last recovery
            // point and a last_rt of 42.
            _daemon.Send(Put, "api/jobs/updatecompliance", new { id, name = "status", vms = new[] { new { id = vmId, name = "status_vm", last_rp = rp, last_rt = 42 } } });

            var job = _daemon.Json(Get, "api/jobs/" + id);
            Assert.Equal((int)JobStatus.Failover, (int)job["status"]);
            Assert.True((bool)job["vms"][0]["is_failover"]);
            Assert.Equal(rp, (DateTime)job["vms"][0]["last_rp"]);
            Assert.Equal(42, (long)job["vms"][0]["last_rt"]);
        }

        [Fact]
        public void Sessions_are_stored_listed_and_counted()
        {
            int id = _daemon.NewJob("sessions");
            var day = new DateTime(2025, 6, 10, 12, 0, 0);
            // Three sessions: a traced Ok test at noon on 10 June 2025, an untraced Warning test
            // an hour later, and a failover with Error the next day.
            var created = _daemon.Send(Post, "api/sessions", new { job_id = id, start_time = day, operation = JobOperationType.test, result = JobResult.Ok, debug_trace = "trace.txt" });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var sessionId = (int)JObject.Parse(_daemon.Text(created))["id"];
            var untraced = _daemon.Json(Post, "api/sessions", new { job_id = id, start_time = day.AddHours(1), operation = JobOperationType.test, result = JobResult.Warning });
            _daemon.Json(Post, "api/sessions", new { job_id = id, start_time = day.AddDays(1), operation = JobOperationType.failover, result = JobResult.Error });

            Assert.Equal(id, (int)_daemon.Json(Get, "api/sessions/" + sessionId)["job_id"]);
            Assert.Equal(HttpStatusCode.NotFound, _daemon.Send(Get, "api/sessions/999999").StatusCode);

            // A start_date and end_date of the same day take in that whole day, so the 12:00 and
            // 13:00 sessions are listed, newest first, and the failover on the 11th is left out.
            var list = _daemon.Json(Get, "api/sessions?start_date=2025-06-10&end_date=2025-06-10&limit=5");
            Assert.Equal(new[] { day.AddHours(1), day }, list.Select(s => (DateTime)s["start_time"]));
            Assert.Single(_daemon.Json(Get, "api/sessions?start_date=2025-06-10&end_date=2025-06-10&limit=1"));
            Assert.Equal(3, _daemon.Json(Get, $"api/sessions/job/{id}").Count());
            // The last session is the one with the latest start, the failover on 11 June.
            Assert.Equal(day.AddDays(1), (DateTime)_daemon.Json(Get, $"api/sessions/job/{id}/last")["start_time"]);

            // The trace is written beside the entry assembly under the name given as debug_trace;
            // the session made without one answers an empty string.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "trace.txt"), "the trace");
            Assert.Equal("the trace", (string)_daemon.Json(Get, "api/sessions/debugtrace/" + sessionId));
            Assert.Equal("", (string)_daemon.Json(Get, "api/sessions/debugtrace/" + untraced["id"]));

            var stats = _daemon.Json(Get, $"api/sessions/job/{id}/teststats");
            // Ok counts as Successful and Warning as Warning, and the expected 0 Failed means the
            // failover with Error is not counted, both per job and in the list over all jobs.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { (int)stats["Successful"], (int)stats["Warning"], (int)stats["Failed"] });
            var all = _daemon.Json(Get, "api/sessions/teststats").Single(s => (int)s["JobId"] == id);
            Assert.Equal(new[] { 1, 1, 0 }, new[] { (int)all["Successful"], (int)all["Warning"], (int)all["Failed"] });
        }

        [Fact]
        public void An_exception_is_answered_with_500_and_its_message()
        {
            // The exception route is expected to answer 500 with the exception's message as the
            // whole body.
            var response = _daemon.Send(Get, "api/jobs/exception");

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal("raise_exception test", _daemon.Text(response));
        }
    }
}
