/*
 * Drives the daemon's run endpoints over HTTP against the shared daemon fixture, checking status
 * codes, reply text and the sessions each call records. AssertRefused checks a refused run by
 * reading the job's newest session. Two tests launch rdrjob.exe under mono through StartJobProcess
 * and reach that process's own API on port 2000 plus the job id. The scheduled test fires the
 * Quartz job keyed "job_" plus the id and polls for the session it leaves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Quartz;
using Quartz.Impl;
using rdrjob.Management;
using Xunit;
using zenmerio.rdr.common;
using zenmerio.rdr.domain.models;

namespace rdrd.Tests
{
    /// <summary>
    /// Test, failover, commit, discard and scheduled runs, and the calls to a running job process
    /// </summary>
    [Collection("daemon")]
    public class RunTests
    {
        private readonly Daemon _daemon;
        /// <summary>
        /// Read once; every refused run in these tests is expected to answer with this text as its
        /// body.
        /// </summary>
        private static readonly string NotLicensed = RunJobResult.RdrNotLicensed.GetStringValue();

        public RunTests(Daemon daemon)
        {
            _daemon = daemon;
        }

        /// <summary>
        /// Expects a 500 whose body is the not-licensed text, and a newest session that records the
        /// given operation as failed, both in its result and in the JobStep parsed from its detail
        /// JSON. Because it takes Last(), it must run right after the call that made the session.
        /// </summary>
        private void AssertRefused(HttpResponseMessage response, int jobId, JobOperationType operation)
        {
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal(NotLicensed, _daemon.Text(response));
            var session = _daemon.Sessions(jobId).Last();
            Assert.Equal(operation, session.operation);
            Assert.Equal(JobResult.Failed, session.result);
            Assert.Equal(JobResult.Failed, session.detail.ToJsonDeserialized<JobStep>().Result);
        }

        /// <summary>
        /// Starts the job process stand-in as "mono rdrjob.exe jobid test" and waits for its API
        /// </summary>
        private static Process StartJobProcess(int jobId)
        {
            // The process serves its API on port 2000 plus the job id, so id 990 listens on 2990.
            var process = Process.Start(new ProcessStartInfo("mono", $"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rdrjob.exe")} {jobId} test") { UseShellExecute = false });
            // Polls the status endpoint up to 60 times with 500 ms pauses, about 30 seconds. If it
            // never answers, the process is still returned and the caller's asserts fail instead.
            using (var client = new HttpClient())
                for (int i = 0; i < 60; i++)
                {
                    try { client.GetStringAsync($"http://localhost:{2000 + jobId}/api/jobs/status").Wait(); break; }
                    catch (Exception) { Thread.Sleep(500); }
                }
            return process;
        }

        [Fact]
        public void Test_failover_commit_and_discard_keep_the_status_rules_and_record_the_refused_licence()
        {
            int id = _daemon.NewJob("runs");
            var vmId = (int)_daemon.Json(HttpMethod.Get, "api/jobs/" + id)["vms"][0]["id"];

            AssertRefused(_daemon.Send(HttpMethod.Get, $"api/jobs/{id}/test"), id, JobOperationType.test);
            // A non-numeric CRPRef is rejected with 406, and the session count below shows that it
            // records no session.
            Assert.Equal(HttpStatusCode.NotAcceptable, _daemon.Send(HttpMethod.Post, $"api/jobs/{id}/failover", new[] { new { Id = vmId, CRPRef = "x" } }).StatusCode);
            // With test_network=true, an empty CRPRef still reaches the licence check and is
            // recorded as testNetwork.
            AssertRefused(_daemon.Send(HttpMethod.Post, $"api/jobs/{id}/failover?test_network=true", new[] { new { Id = vmId, CRPRef = "" } }), id, JobOperationType.testNetwork);
            AssertRefused(_daemon.Send(HttpMethod.Post, $"api/jobs/{id}/failover", new[] { new { Id = vmId, CRPRef = "12" } }), id, JobOperationType.failover);
            // The refused failover still stores its CRPRef on the VM as failover_id.
            Assert.Equal("12", (string)_daemon.Json(HttpMethod.Get, "api/jobs/" + id)["vms"][0]["failover_id"]);
            Assert.Equal(HttpStatusCode.InternalServerError, _daemon.Send(HttpMethod.Get, $"api/jobs/{id}/commit").StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, _daemon.Send(HttpMethod.Get, $"api/jobs/{id}/discard").StatusCode);
            // Only the calls on 64, 66 and 67 made sessions; the 406 and the two 500s made none.
            Assert.Equal(3, _daemon.Sessions(id).Length);

            // Puts the job in Failover status so that commit and discard reach the licence check.
            _daemon.Send(HttpMethod.Put, $"api/jobs/status?jobId={id}&status={(int)JobStatus.Failover}", new object[0]);
            Assert.Equal(HttpStatusCode.InternalServerError, _daemon.Send(HttpMethod.Post, $"api/jobs/{id}/failover", new object[0]).StatusCode);
            AssertRefused(_daemon.Send(HttpMethod.Get, $"api/jobs/{id}/commit"), id, JobOperationType.commit);
            // The refused commit still clears the failover_id stored on 68.
            Assert.Null((string)_daemon.Json(HttpMethod.Get, "api/jobs/" + id)["vms"][0]["failover_id"]);
            AssertRefused(_daemon.Send(HttpMethod.Get, $"api/jobs/{id}/discard"), id, JobOperationType.discard);
        }

        [Fact]
        public void A_job_already_running_answers_409_and_records_a_skipped_session()
        {
            int id = _daemon.NewJob("running");
            // While this process runs for the id, the daemon answers the test run with 409 and
            // records exactly one Skipped session.
            using (var process = StartJobProcess(id))
            {
                var response = _daemon.Send(HttpMethod.Get, $"api/jobs/{id}/test");

                Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
                Assert.Equal(JobResult.Skipped, _daemon.Sessions(id).Single().result);
                // Disposing a Process does not end it, so it is killed first.
                process.Kill();
            }
        }

        [Fact]
        public void A_firing_schedule_runs_the_job_as_a_backup()
        {
            // The schedule time does not matter here, because the trigger below fires the job at
            // once.
            int id = _daemon.NewJob("scheduled", null, new { days_of_week = "*", start_time = DateTime.Today.AddHours(2) });

            // A new factory's GetScheduler returns the default scheduler already in this process,
            // so this reaches the daemon's scheduler only when both run here under that name.
            new StdSchedulerFactory().GetScheduler().Result.TriggerJob(new JobKey("job_" + id)).Wait();
            // Waits up to 40 × 250 ms, about 10 seconds, and stops at the first session.
            for (int i = 0; i < 40 && _daemon.Sessions(id).Length == 0; i++)
                Thread.Sleep(250);

            var session = Assert.Single(_daemon.Sessions(id));
            Assert.Equal(JobOperationType.Backup, session.operation);
            Assert.Equal(JobResult.Failed, session.result);
        }

        [Fact]
        public void A_running_job_is_monitored_paused_resumed_and_cancelled()
        {
            // No job is created for this fixed id; the active endpoints act on the process started
            // for it.
            const int id = 990;
            using (var process = StartJobProcess(id))
            {
                // Gives the process time to report progress above zero before it is monitored.
                Thread.Sleep(1200);
                Assert.True((int)_daemon.Json(HttpMethod.Get, $"api/jobs/active/{id}/monitor")["Progress"] > 0);

                Assert.Equal(HttpStatusCode.OK, _daemon.Send(HttpMethod.Get, $"api/jobs/active/{id}/pause").StatusCode);
                // The process answers its status as a JSON string, so the quotes are part of the
                // text.
                Assert.Equal("\"Paused\"", new HttpClient().GetStringAsync($"http://localhost:{2000 + id}/api/jobs/status").Result);
                Assert.Equal(HttpStatusCode.OK, _daemon.Send(HttpMethod.Get, $"api/jobs/active/{id}/resume").StatusCode);
                Assert.Equal("\"Running\"", new HttpClient().GetStringAsync($"http://localhost:{2000 + id}/api/jobs/status").Result);

                Assert.Equal(HttpStatusCode.OK, _daemon.Send(HttpMethod.Get, $"api/jobs/active/{id}/cancel").StatusCode);
                Assert.True(process.WaitForExit(10000));
            }

            // Once the process has exited, pause answers with the JobNotRunning text and monitor
            // answers 404.
            var notRunning = _daemon.Send(HttpMethod.Get, $"api/jobs/active/{id}/pause");
            Assert.Equal(RunJobResult.JobNotRunning.GetStringValue(), _daemon.Text(notRunning));
            Assert.Equal(HttpStatusCode.NotFound, _daemon.Send(HttpMethod.Get, $"api/jobs/active/{id}/monitor").StatusCode);
        }
    }
}
