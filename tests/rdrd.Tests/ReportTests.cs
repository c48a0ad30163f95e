/*
 * Builds jobs whose VMs carry a last recovery point set minutes before now and a last test time in
 * seconds, then checks the compliance endpoints and, with an SmtpListener open around a call, the
 * mails the daemon sends. Every job gets the profile from Daemon.NewProfile, whose rpo of 60 and
 * rto of 10 are the objectives measured against. Because the database is shared with other tests,
 * job figures are found by job id and the summary is compared as a difference.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using rdrd.Scheduler;
using Xunit;
using zenmerio.rdr.domain.models;

namespace rdrd.Tests
{
    /// <summary>
    /// Compliance figures and the mail reports, read from a local SMTP listener
    /// </summary>
    [Collection("daemon")]
    public class ReportTests
    {
        private readonly Daemon _daemon;

        public ReportTests(Daemon daemon)
        {
            _daemon = daemon;
        }

        /// <summary>
        /// rpoMinutesAgo sets last_rp that many minutes before now and rtoSeconds becomes last_rt;
        /// null for both leaves the VM unmeasured.
        /// </summary>
        private static object Vm(string name, int? rpoMinutesAgo, int? rtoSeconds) => new
        {
            name,
            last_rp = rpoMinutesAgo.HasValue ? DateTime.Now.AddMinutes(-rpoMinutesAgo.Value) : (DateTime?)null,
            last_rt = rtoSeconds
        };

        /// <summary>
        /// Daemon.NewJob stores only the first VM, so the stored job is fetched, given the full VM
        /// list and sent back with PUT without its profile.
        /// </summary>
        private int NewJob(string name, params object[] vms)
        {
            int id = _daemon.NewJob(name, vms[0]);
            var job = _daemon.Json(HttpMethod.Get, "api/jobs/" + id);
            ((Newtonsoft.Json.Linq.JObject)job).Remove("profile");
            job["vms"] = Newtonsoft.Json.Linq.JArray.FromObject(vms);
            _daemon.Send(HttpMethod.Put, "api/jobs", job);
            return id;
        }

        [Fact]
        public void Compliance_is_Error_for_any_vm_beyond_its_objective_Ok_when_all_meet_it_else_Skip()
        {
            var before = _daemon.Json(HttpMethod.Get, "api/jobs/compliance/summary");
            // Against rpo 60 and rto 10: 10 minutes and 120 seconds meet both, 120 minutes and
            // 1200 seconds exceed both, and no values give Skip; one Error VM makes the job Error,
            // Ok mixed with Skip makes it Skip, and cmp_ok at 59 minutes and 600 seconds still
            // meets both.
            int error = NewJob("cmp_error", Vm("ok", 10, 120), Vm("late", 120, 1200), Vm("unmeasured", null, null));
            int skip = NewJob("cmp_skip", Vm("ok", 10, 120), Vm("unmeasured", null, null));
            int ok = NewJob("cmp_ok", Vm("ok", 59, 600));

            var vms = _daemon.Json(HttpMethod.Get, "api/jobs/compliance/" + error).OrderBy(v => (string)v["name"]).ToList();
            Assert.Equal(new[] { "late", "ok", "unmeasured" }, vms.Select(v => (string)v["name"]));
            Assert.Equal(new[] { JobResult.Error, JobResult.Ok, JobResult.Skip }, vms.Select(v => (JobResult)(int)v["rpo_status"]));
            Assert.Equal(new[] { JobResult.Error, JobResult.Ok, JobResult.Skip }, vms.Select(v => (JobResult)(int)v["rto_status"]));
            // rto_actual is a TimeSpan in d.hh:mm:ss form, 120 seconds giving 0.00:02:00, and an
            // unmeasured VM's rpo_actual is an empty string.
            Assert.Equal("0.00:02:00", (string)vms[1]["rto_actual"]);
            Assert.Equal("", (string)vms[2]["rpo_actual"]);

            var jobs = _daemon.Json(HttpMethod.Get, "api/jobs/compliance");
            Assert.Equal(JobResult.Error, (JobResult)(int)jobs.Single(j => (int)j["job_id"] == error)["rpo_status"]);
            Assert.Equal(JobResult.Skip, (JobResult)(int)jobs.Single(j => (int)j["job_id"] == skip)["rto_status"]);
            Assert.Equal(JobResult.Ok, (JobResult)(int)jobs.Single(j => (int)j["job_id"] == ok)["rpo_status"]);

            var after = _daemon.Json(HttpMethod.Get, "api/jobs/compliance/summary");
            Assert.Equal(1, (int)after["compliance_ok"] - (int)before["compliance_ok"]);
            // cmp_error and cmp_skip both count as failed, so a Skip job is not counted as ok.
            Assert.Equal(2, (int)after["compliance_failed"] - (int)before["compliance_failed"]);
        }

        [Fact]
        public void Compliance_of_a_job_whose_profile_has_it_off_is_not_found()
        {
            var profile = Daemon.NewProfile("cmp_off_profile");
            profile.is_compliance_enabled = false;
            var created = _daemon.Json(HttpMethod.Post, "api/profile", profile);
            // The job is made directly, with no VMs, on a profile that has compliance off.
            var job = _daemon.Json(HttpMethod.Post, "api/jobs", new { name = "cmp_off", is_enabled = true, profile_id = created["id"] });

            Assert.Equal(HttpStatusCode.NotFound, _daemon.Send(HttpMethod.Get, "api/jobs/compliance/" + job["id"]).StatusCode);
        }

        [Fact]
        public void Compliance_mail_counts_a_job_ready_only_when_every_vm_is_Ok()
        {
            NewJob("cmpmail_ready", Vm("ready_vm", 5, 60));
            // mixed_late_vm is 600 minutes old against an rpo of 60, so cmpmail_mixed is not ready
            // while cmpmail_ready is.
            NewJob("cmpmail_mixed", Vm("mixed_ok_vm", 5, 60), Vm("mixed_late_vm", 600, 60));

            using (var smtp = new SmtpListener())
            {
                // The recipient and the CMPMAIL segment go in the path; the expected table counts
                // only the two cmpmail jobs, one ready and one failed, giving 50% each and 0%
                // warning.
                Assert.Equal(HttpStatusCode.OK, _daemon.Send(HttpMethod.Get, "api/jobs/compliance/send_mail/someone@example.com/CMPMAIL").StatusCode);

                var mail = Assert.Single(smtp.Mails);
                Assert.Contains("someone@example.com", Header(mail, "To"));
                var body = mail;
                Assert.Contains("ready_vm", body);
                Assert.Contains("mixed_late_vm", body);
                // success, warning and failed jobs of the readiness table
                Assert.Equal(new[] { "1 (50%)", "0 (0%)", "1 (50%)" }, Regex.Matches(body, @">(\d+ \([\d.]+%\))<").Cast<Match>().Take(3).Select(m => m.Groups[1].Value));
            }
        }

        [Fact]
        public void A_failed_session_mails_its_run_report_to_the_schedule_recipients_and_an_Ok_one_mails_nothing()
        {
            int id = _daemon.NewJob("runmail");
            var traceDir = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            // The trace file is written beside the entry assembly with CRLF line ends; the mail is
            // expected to carry it as DebugTrace.txt.
            File.WriteAllText(Path.Combine(traceDir, "runmail.txt"), "first\r\nsecond");
            var detail = new { Name = "runmail run", Result = JobResult.Error, Progress = 100, SubSteps = new[] { new { Name = "power on", Result = JobResult.Ok, Progress = 100 } } };

            using (var smtp = new SmtpListener())
            {
                // The Ok session is posted first with the listener open, so Assert.Single below
                // also proves it sent no mail.
                _daemon.Send(HttpMethod.Post, "api/sessions", new { job_id = id, start_time = DateTime.Now, operation = JobOperationType.test, result = JobResult.Ok, detail = Newtonsoft.Json.JsonConvert.SerializeObject(detail) });
                var created = _daemon.Send(HttpMethod.Post, "api/sessions", new { job_id = id, start_time = DateTime.Now, operation = JobOperationType.test, result = JobResult.Error, detail = Newtonsoft.Json.JsonConvert.SerializeObject(detail), debug_trace = "runmail.txt" });
                Assert.Equal(HttpStatusCode.Created, created.StatusCode);

                var mail = Assert.Single(smtp.Mails);
                Assert.Contains("schedule@localhost", Header(mail, "To"));
                Assert.Contains("DebugTrace.txt", mail);
                var body = mail;
                Assert.Contains("power on", body);
                // the run's own Error result colours its row red, though its only step is Ok
                Assert.Matches("runmail run</td><td style=\"[^\"]*background-color:#c0392b", body);
            }
        }

        [Fact]
        public void The_nightly_report_stops_at_the_refused_licence()
        {
            using (var smtp = new SmtpListener())
            {
                // ScheduledReport runs directly with a null context and is expected to send
                // nothing because the licence check refuses; the one mail comes from the send_mail
                // call.
                new ScheduledReport().Execute(null).Wait();
                _daemon.Send(HttpMethod.Get, "api/jobs/compliance/send_mail");

                Assert.Single(smtp.Mails);
            }
        }

        /// <summary>
        /// Reads the first header line of that name from the raw mail text; an absent header gives
        /// an empty string.
        /// </summary>
        private static string Header(string mail, string name) => Regex.Match(mail, "^" + name + ": (.*)$", RegexOptions.Multiline).Groups[1].Value;
    }
}
