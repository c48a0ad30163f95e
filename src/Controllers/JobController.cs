/*
 * Exposes an HTTP API over the jobs stored in RdrContext, with their VMs, schedules, profiles and
 * run sessions. Read endpoints load jobs from the database and merge in next run times from
 * JobScheduler and last run times from job_sessions. Endpoints that add, replace, delete, enable
 * or disable a job also add or remove its JobScheduler entry, so the in-memory schedule follows
 * the stored one. Run, cancel, pause and resume calls go to JobManager, and CommonMessage turns
 * its RunJobResult into an HTTP status. Each controller instance creates its own context, which
 * every action shares and Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using Microsoft.EntityFrameworkCore;
using rdrd.DAL;
using rdrd.JobManagers;
using rdrd.Scheduler;
using rdrd.Tools;
using zenmerio.rdr.common;
using zenmerio.rdr.domain.dtos;
using zenmerio.rdr.domain.models;

namespace rdrd.Controllers
{
    public class JobController : ApiController
    {
        /// <summary>
        /// Created once per controller instance and used by every action, so entities loaded
        /// earlier in a request stay tracked for later saves in the same request; released in
        /// Dispose.
        /// </summary>
        private readonly RdrContext _context;

        public JobController()
        {
            _context = new RdrContext();
        }

        /// <summary>
        /// Gets all jobs
        /// </summary>
        /// <returns>List of jobs</returns>
        [Route("api/jobs")]
        [HttpGet]
        public HttpResponseMessage Get()
        {
            var jobs = _context.jobs
                .Include(x => x.vms)
                .Include(x => x.schedule)
                .Include(x => x.profile).ToList();
            // Next run times come back as pairs keyed by a string; here each key is compared with
            // a job id in invariant form, so job 12 matches key "12". Keys with no matching job
            // are ignored.
            var nextRuns = JobScheduler.GetNextRunTime().ToList();
            foreach (var s in nextRuns)
            {
                var j = jobs.FirstOrDefault(x => x.id.ToString(CultureInfo.InvariantCulture) == s.Key);
                if (j != null)
                { 
                    j.next_run_time = s.Value;
                }
            }

            jobs
            .ForEach(f =>
            {
                // Runs one query per job for its newest session start. With no sessions,
                // FirstOrDefault on a DateTime gives DateTime.MinValue, which the check below
                // treats as "never run" and leaves last_run_time unset.
                var lastrun = _context.job_sessions.Where(w => w.job_id == f.id)
                                     .OrderByDescending(o => o.start_time).Select(s => s.start_time).FirstOrDefault();
                if (lastrun != DateTime.MinValue)
                {
                    // ToString here uses the current culture, unlike the invariant id comparison
                    // above.
                    f.last_run_time = lastrun.ToString();
                }
            });
            return Request.CreateResponse(HttpStatusCode.OK, jobs);
        }

        /// <summary>
        /// Gets a job with its information, VMs
        /// </summary>
        /// <param name="jobid">job id</param>
        /// <returns>job and its information</returns>
        [HttpGet]
        [Route("api/jobs/{jobid}")]
        public job Get(int jobid)
        {
            var job = _context.jobs
                .Include(x => x.vms)
                .Include(x => x.schedule)
                .Include(x => x.profile).FirstOrDefault(x => x.id == jobid);
            if (job == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // IP and test rows, with their test parameters, are loaded per VM in separate queries
            // rather than through the job query's Include chain.
            job.vms.ToList().ForEach(f =>
            {
                f.vm_ips =
                    _context.vm_ips.Where(w => w.vm_id == f.id).ToList();
                f.vm_tests =
                    _context.vm_tests.Include(x=>x.vm_test_params).Where(w => w.vm_id == f.id).ToList();
            });

            // With no matching key, FirstOrDefault returns a default pair whose Value is null, so
            // the check below keeps next_run_time unchanged for unscheduled jobs.
            var nextrun = JobScheduler.GetNextRunTime()
                .FirstOrDefault(w => w.Key == job.id.ToString(CultureInfo.InvariantCulture));
            if(nextrun.Value!=null)
                job.next_run_time = nextrun.Value;
            
            return job;
        }

        /// <summary>
        /// Updates a job
        /// </summary>
        /// <param name="job">job to update</param>
        /// <returns>updated job</returns>
        [Route("api/jobs")]
        [HttpPut]
        public HttpResponseMessage Put(job job)
        {
            if (!ModelState.IsValid) return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);

            // Existence is checked by id only; the name appears only in the error message.
            var exists = _context.jobs.Any(f => f.id == job.id);
            if (!exists)
                return Request.CreateResponse(HttpStatusCode.NotFound,
                    string.Format("Cant update job ({0}), it doesnt exist.", job.name));

            //check if the settings profile exists
            var profile = _context.profiles.Any(x => x.id == job.profile_id);
            if (!profile)
                return Request.CreateResponse(HttpStatusCode.NotFound,
                    string.Format("Service Profile '{0}' does not exists.", job.profile_id));

            // Complete is called only after both saves and the scheduler calls; an exception
            // before that disposes the scope uncompleted, so the delete is not committed without
            // the insert.
            using (var scope = new TransactionScope())
            {
                // The stored job is loaded again inside the scope, and a missing row here becomes
                // a 404 even though the check above passed.
                var j = _context.jobs
                    .Include(x => x.vms)
                    .Include(x => x.schedule)
                    .FirstOrDefault(f => f.id == job.id);
                if (j == null)
                    throw new HttpResponseException(HttpStatusCode.NotFound);

                // The stored VMs' IPs and tests are loaded so they are tracked by the context when
                // the job is removed below.
                j.vms.ToList().ForEach(localvm =>
                {
                    localvm.vm_ips =
                        _context.vm_ips.Where(w => w.vm_id == localvm.id).ToList();
                    localvm.vm_tests =
                        _context.vm_tests.Include(x => x.vm_test_params).Where(w => w.vm_id == localvm.id).ToList();
                });
                // Status always comes from the stored job, so a client cannot change it through
                // this endpoint; ChangeStatus is the way to do that.
                job.status = j.status;
                // For each stored VM whose id appears in the incoming job, runtime fields are
                // copied from the stored row over whatever the client sent. Incoming VMs with no
                // stored match keep their client values.
                foreach (var vm in j.vms)
                {
                    var v = job.vms.FirstOrDefault(f => f.id == vm.id);
                    if (v != null)
                    {
                        v.is_failover = vm.is_failover;
                        v.vm_ref = vm.vm_ref;
                        v.last_rp = vm.last_rp;
                        v.last_rt = vm.last_rt;
                        v.vm_state = vm.vm_state;
                    }
                }

                // The update is a delete followed by an insert of the whole incoming graph. The
                // first save must come before Add so that the old rows are gone before the new
                // graph is inserted.
                _context.jobs.Remove(j);
                _context.SaveChanges();

                _context.jobs.Add(job);

                _context.SaveChanges();

                // The scheduler changes only once the job is stored, so a failed save leaves the
                // old schedule running.
                if (j.schedule != null)
                {
                    // The lookup above used job.id, so this removes the entry of the job being
                    // replaced.
                    JobScheduler.RemoveSchedule(job.id);
                }
                // A disabled job gets no scheduler entry even if it carries a schedule.
                if (job.schedule != null && job.is_enabled)
                    JobScheduler.AddJobSchedule(job.id, job.schedule);

                scope.Complete();
            }

            return Request.CreateResponse(HttpStatusCode.OK, job);
        }

        /// <summary>
        /// Creates a job
        /// </summary>
        /// <param name="job">job to create</param>
        /// <returns>a job</returns>
        [Route("api/jobs")]
        [HttpPost]
        public HttpResponseMessage Post(job job)
        {
            if (!ModelState.IsValid)
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);

            // Names must be unique among jobs; a clash is answered with 500, not 409.
            if (_context.jobs.Any(f => f.name == job.name))
                return Request.CreateResponse(HttpStatusCode.InternalServerError,
                    string.Format("Name must be unique, '{0}' already exists.", job.name));

            var profile = _context.profiles.Any(x => x.id == job.profile_id);
            if (!profile)
                return Request.CreateResponse(HttpStatusCode.InternalServerError,
                    string.Format("Service Profile '{0}' does not exists.", job.profile_id));

            // Persisting is left to ManageJobsID.CreateJob. The scheduler entry below is keyed by
            // job.id as it stands after that call.
            ManageJobsID.CreateJob(job, _context);
            // Unlike Put and Enable, is_enabled is not checked here, so a job created disabled
            // with a schedule is still scheduled.
            if (job.schedule != null)
                JobScheduler.AddJobSchedule(job.id, job.schedule);
            
            return Request.CreateResponse(HttpStatusCode.Created, job);
        }

        /// <summary>
        /// Change the status of a job
        /// </summary>
        /// <param name="jobId">job id</param>
        /// <param name="status">status to change</param>
        /// <param name="vms">list of vms to update </param>
        /// <returns>response</returns>
        [Route("api/jobs/status")]
        [HttpPut]
        public HttpResponseMessage ChangeStatus([FromUri] int jobId, [FromUri] JobStatus status,
            [FromBody] List<VMDto> vms)
        {
            var job = _context.jobs.Include(x => x.vms).FirstOrDefault(x => x.id.Equals(jobId));
            if (job == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            // A null body changes only the status. Otherwise, VMs matched by Id get is_failover
            // from the body, and unlisted VMs are left as they are.
            if (vms != null)
            {
                foreach (var localvm in job.vms)
                {
                    var v = vms.FirstOrDefault(f => f.Id == localvm.id);
                    if (v != null)
                    {
                        localvm.is_failover = v.IsFailover;

                        _context.Entry(localvm).State = EntityState.Modified;
                    }
                }
            }
            job.status = status;
            // Update marks the job and its tracked graph as modified, so the status and any VM
            // flags are written in the single save that follows.
            _context.Entry(job).Context.Update(job);
            _context.SaveChanges();
            return Request.CreateResponse(HttpStatusCode.OK, "Job updated");
        }

        /// <summary>
        /// Updates the VMs compliance information
        /// </summary>
        /// <param name="job">job to update</param>
        /// <returns>response</returns>
        [Route("api/jobs/updatecompliance")]
        [HttpPut]
        public HttpResponseMessage UpdateCompliance([FromBody] job job)
        {
            if (!ModelState.IsValid)
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);

            var j = _context.jobs.Include(x => x.vms).FirstOrDefault(x => x.id.Equals(job.id));
            if (j == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            if (job.vms != null)
            {
                // Only last_rp and last_rt are taken from the request, per VM matched by id; every
                // other field in the posted job is ignored.
                foreach (var localvm in j.vms)
                {
                    var v = job.vms.FirstOrDefault(f => f.id == localvm.id);
                    if (v != null)
                    {
                        localvm.last_rp = v.last_rp;
                        localvm.last_rt = v.last_rt;
                        _context.Entry(localvm).State = EntityState.Modified;
                    }
                }
            }
            _context.Entry(j).Context.Update(j);
            // The save failure is logged and then rethrown unchanged, so the caller still gets the
            // error.
            try
            {
                _context.SaveChanges();
            }
            catch (Exception e)
            {
                Logger.ErrorEx(e);
                throw;
            }
            return Request.CreateResponse(HttpStatusCode.OK, "Job updated");
        }

        /// <summary>
        /// Gets all the scheduled tasks for the jobs
        /// </summary>
        /// <returns>scheduled tasks</returns>
        [Route("api/jobs/scheduledtasks")]
        [HttpGet]
        public IEnumerable<JobScheduledDto> GetScheduledTasks()
        {
            var lstresult = new List<JobScheduledDto>();

            // One result row is built per stored schedule, not per job, and each row takes its
            // enabled flag, id and name from the schedule's job.
            var schedulesdb = _context.schedules.Include(x => x.job).ToList();
            var schedules = JobScheduler.GetNextRunTime().ToList();

            schedulesdb.ForEach(f =>
            {
                // Here the scheduler key is compared with the schedule's own id, not the job id.
                // When nothing matches, s is a default pair and NextRunTime ends up null.
                var s = schedules.FirstOrDefault(x => f.id.ToString(CultureInfo.InvariantCulture) == x.Key);

                lstresult.Add(new JobScheduledDto
                {
                    Enabled = f.job.is_enabled,
                    JobId = f.job.id,
                    JobName = f.job.name,
                    NextRunTime = s.Value,
                    Summary = f.Summary()
                });
            });
            return lstresult;
        }

        /// <summary>
        /// Deletes a job
        /// </summary>
        /// <param name="jobId">job to delete</param>
        /// <returns>response</returns>
        [HttpDelete]
        [Route("api/jobs/{jobId}")]
        public HttpResponseMessage Delete(int jobId)
        {
            var job = _context.jobs
                .Include(x => x.schedule)
                .Include(x => x.vms)
                .FirstOrDefault(f => f.id == jobId);
            if (job == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // The scheduler entry is removed before the database delete, and this runs whether or
            // not the job has a schedule.
            JobScheduler.RemoveSchedule(jobId);

            // VM IPs and tests are loaded so they are tracked when the job is removed.
            job.vms.ToList().ForEach(f =>
                {
                    f.vm_ips =
                        _context.vm_ips.Where(w => w.vm_id == f.id).ToList();
                    f.vm_tests =
                        _context.vm_tests.Include(x=>x.vm_test_params).Where(w => w.vm_id == f.id).ToList();
                }
            );
            // Session rows are marked deleted one by one and go out in the same SaveChanges as the
            // job removal.
            _context.job_sessions.Where(w => w.job_id == jobId).ToList().ForEach(f =>
            {
                _context.Entry(f).State = EntityState.Deleted;
            });
            _context.jobs.Remove(job);

            _context.SaveChanges();

            return Request.CreateResponse(HttpStatusCode.OK, "Job deleted");
        }

        /// <summary>
        /// Executes a test of a job
        /// </summary>
        /// <param name="jobId">job to test</param>
        /// <returns>response</returns>
        [Route("api/jobs/{jobId}/test")]
        [HttpGet]
        public HttpResponseMessage Test(int jobId)
        {
            // Only existence is checked here; the status checks that Failover, Commit and Discard
            // make are not applied to a test run.
            var job = _context.jobs.FirstOrDefault(f => f.id == jobId);
            if (job == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // The RunJobResult is mapped to an HTTP status by CommonMessage.
            return CommonMessage(JobManager.RunJob(jobId, JobOperationType.test));
        }

        /// <summary>
        /// Executes a failover operation
        /// </summary>
        /// <param name="jobId">job to execute</param>
        /// <param name="vmcrp">list of CRP for vms if those exists</param>
        /// <returns>response</returns>
        [HttpPost]
        [Route("api/jobs/{jobId}/failover")]
        public HttpResponseMessage Failover(int jobId, List<VMCrpDto> vmcrp, [FromUri] bool test_network = false)
        {
            var job = _context.jobs.Include(x => x.vms).FirstOrDefault(x => x.id.Equals(jobId));
            if (job == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // Failover is allowed only from the Normal status; Commit and Discard require the
            // opposite.
            if (job.status != JobStatus.Normal)
                throw new Exception("Cannot run failover in the current status");

            foreach (var vm in job.vms)
            {
                // Every VM's failover_id is cleared first, so VMs left out of vmcrp end up with
                // null.
                vm.failover_id = null;
                if (vmcrp != null)
                {
                    var crp = vmcrp.FirstOrDefault(f => f.Id == vm.id);
                    if (crp != null)
                    {
                        // A listed VM with an empty reference gets the marker value "TRUE" instead
                        // of a recovery point reference.
                        if (string.IsNullOrEmpty(crp.CRPRef))
                        {
                            vm.failover_id = "TRUE";
                        }
                        else
                        {
                            // Hyper-V VM types keep the reference string as sent; all other types
                            // must pass the numeric check below.
                            if (vm.vm_type == VirtualMachineType.Hyperv || vm.vm_type == VirtualMachineType.Hypervdp)
                            {
                                vm.failover_id = crp.CRPRef;
                            }
                            else
                            {
                                int crpref;
                                // A failed parse leaves crpref at 0, so "15" passes while "abc",
                                // "0" or "-3" throw. The message is passed as the exception's
                                // parameter name. The throw happens before SaveChanges, so no VM
                                // change from this request is stored.
                                int.TryParse(crp.CRPRef, out crpref);
                                if (crpref <= 0)
                                    throw new ArgumentNullException("Invalid CRP Reference");
                                vm.failover_id = crp.CRPRef;
                            }
                        }
                    }
                }
                _context.Entry(vm).State = EntityState.Modified;
            }
            // The failover ids are saved before the run starts.
            _context.SaveChanges();
            // test_network picks the testNetwork operation in place of a real failover; both use
            // the ids saved above.
            if (test_network)
                return CommonMessage(JobManager.RunJob(jobId, JobOperationType.testNetwork));
            else
                return CommonMessage(JobManager.RunJob(jobId, JobOperationType.failover));
        }

        /// <summary>
        /// Executes a commit operation
        /// </summary>
        /// <param name="jobId">job to commit</param>
        /// <returns>response</returns>
        [Route("api/jobs/{jobId}/commit")]
        [HttpGet]
        public HttpResponseMessage Commit(int jobId)
        {
            var job = _context.jobs.Include(x => x.vms).FirstOrDefault(f => f.id == jobId);
            if (job == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);
            // Commit is rejected in the Normal status, so it only runs after the job has left
            // Normal.
            if (job.status == JobStatus.Normal)
                throw new Exception("Cannot run commit in the current status");

            // failover_id is cleared on every VM and saved before the commit run starts.
            foreach (var vm in job.vms)
            {
                vm.failover_id = null;
                _context.Entry(vm).State = EntityState.Modified;
            }
            _context.SaveChanges();
            return CommonMessage(JobManager.RunJob(jobId, JobOperationType.commit));
        }

        /// <summary>
        /// Executes a discard operation
        /// </summary>
        /// <param name="jobId">job to discard</param>
        /// <returns>response</returns>
        [HttpGet]
        [Route("api/jobs/{jobId}/discard")]
        public HttpResponseMessage Discard(int jobId)
        {
            var job = _context.jobs.Include(x => x.vms).FirstOrDefault(f => f.id == jobId);
            if (job == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);
            // Same status rule as Commit: discard is rejected while the job is Normal.
            if (job.status == JobStatus.Normal)
                throw new Exception("Cannot run discard in the current status");
            // As in Commit, every VM's failover_id is cleared and saved before the discard run
            // starts.
            foreach (var vm in job.vms)
            {
                vm.failover_id = null;
                _context.Entry(vm).State = EntityState.Modified;
            }
            _context.SaveChanges();
            return CommonMessage(JobManager.RunJob(jobId, JobOperationType.discard));
        }

        /// <summary>
        /// Executes a enable operation, enables a job
        /// </summary>
        /// <param name="jobId">job to enable</param>
        /// <returns>response</returns>
        [HttpGet]
        [Route("api/jobs/{jobId}/enable")]
        public HttpResponseMessage Enable(int jobId)
        {
            var job = _context.jobs.Include(x => x.vms).Include(x => x.schedule).FirstOrDefault(x => x.id == jobId);
            if (job == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            job.is_enabled = true;
            // The scheduler entry is added before the flag is saved, so a failed save still leaves
            // the job scheduled.
            if (job.schedule != null)
                JobScheduler.AddJobSchedule(job.id, job.schedule);

            _context.Entry(job).State = EntityState.Modified;
            _context.SaveChanges();
            return Request.CreateResponse(HttpStatusCode.OK, "Enable OK");
        }

        /// <summary>
        /// Executes a disable operation, disables a job
        /// </summary>
        /// <param name="jobId">job to disable</param>
        /// <returns>response</returns>
        [Route("api/jobs/{jobId}/disable")]
        [HttpGet]
        public HttpResponseMessage Disable(int jobId)
        {
            var job = _context.jobs.Include(x => x.vms).Include(x => x.schedule).FirstOrDefault(x => x.id == jobId);
            if (job == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            job.is_enabled = false;
            // The entry is removed whether or not the job has a schedule, and before the flag is
            // saved.
            JobScheduler.RemoveSchedule(job.id);

            _context.Entry(job).State = EntityState.Modified;
            _context.SaveChanges();
            return Request.CreateResponse(HttpStatusCode.OK, "Disable OK");
        }
        

        /// <summary>
        /// Cancels a job
        /// </summary>
        /// <param name="jobId">job</param>
        /// <returns>response</returns>
        [Route("api/jobs/active/{jobId}/cancel")]
        [HttpGet]
        public HttpResponseMessage CancelJob(int jobId)
        {
            // Only logs and delegates; the job id is not checked against the database.
            Logger.Information(string.Format("Cancel Job ({0})", jobId));

            return CommonMessage(JobManager.CancelJob(jobId));
        }

        /// <summary>
        /// Pause a job execution
        /// </summary>
        /// <param name="jobId">job</param>
        /// <returns>response</returns>
        [Route("api/jobs/active/{jobId}/pause")]
        [HttpGet]
        public HttpResponseMessage PauseJob(int jobId)
        {
            // Like CancelJob: logs, delegates, and maps the result through CommonMessage.
            Logger.Information(string.Format("Pause Job ({0})", jobId));

            return CommonMessage(JobManager.PauseJob(jobId));
        }

        /// <summary>
        /// Resumes a job execution
        /// </summary>
        /// <param name="jobId">job</param>
        /// <returns>response</returns>
        [HttpGet]
        [Route("api/jobs/active/{jobId}/resume")]
        public HttpResponseMessage ResumeJob(int jobId)
        {
            // Like PauseJob: logs, delegates, and maps the result through CommonMessage.
            Logger.Information(string.Format("Resume Job ({0})", jobId));

            return CommonMessage(JobManager.ResumeJob(jobId));
        }

        /// <summary>
        /// Returns JobManager's monitor data as it is, without a database lookup.
        /// </summary>
        [HttpGet]
        [Route("api/jobs/active/{jobId}/monitor")]
        public JobMonitorDto GetJobMonitor(int jobId)
        {
            return JobManager.MonitorJob(jobId);
        }
        
        [HttpGet]
        [Route("api/jobs/exit")]
        public HttpResponseMessage ApplicationExit()
        {
            Logger.Information("Exit Application");
            // Signals the process-wide ShutDown event and then still returns a normal 200 to the
            // caller.
            Program.ShutDown.Set();
            return Request.CreateResponse(HttpStatusCode.OK, "Closing rdrd OK");
        }

        /// <summary>
        /// Only enabled jobs whose profile has compliance turned on are evaluated. The result is
        /// one GetJobCompliance entry per job.
        /// </summary>
        [HttpGet]
        [Route("api/jobs/compliance")]
        public HttpResponseMessage GetCompliance()
        {
            //get all valid jobs;

            var jobs =
                _context.jobs
                    .Include(x => x.vms)
                    .Include(x => x.profile)
                    .Where(j => j.is_enabled && j.profile.is_compliance_enabled)
                    .ToList();

            var complianceResult = jobs
                .Select(j => j.GetJobCompliance()).ToList();

            return Request.CreateResponse(HttpStatusCode.OK, complianceResult);
        }

        [HttpGet]
        [Route("api/jobs/compliance/summary")]
        public dynamic GetComplianceStats()
        {
            //get all valid jobs;

            var jobs =
                _context.jobs
                    .Include(x => x.vms)
                    .Include(x => x.profile)
                    .Where(j => j.is_enabled && j.profile.is_compliance_enabled)
                    .ToList();

            // Uses the same job filter as GetCompliance and then reduces the per-job results to
            // counts.
            var complianceList = jobs
                .Select(j => j.GetJobCompliance()).ToList();

            dynamic complianceResult = new ExpandoObject();

            // compliance_ok and compliance_failed always add up to the number of jobs. A job
            // failing both RPO and RTO counts once in compliance_failed but once in each of
            // rpo_failed and rto_failed. For example, with jobs A (both ok), B (RPO fails) and C
            // (both fail): ok=1, failed=2, rpo_failed=2, rto_failed=1.
            complianceResult.compliance_ok =
                complianceList.Where(x => x.rpo_status == JobResult.Success && x.rto_status == JobResult.Success).Count();
            complianceResult.compliance_failed =
                complianceList.Where(x => x.rpo_status != JobResult.Success || x.rto_status != JobResult.Success).Count();
            complianceResult.rpo_failed =
                complianceList.Where(x => x.rpo_status != JobResult.Success).Count();
            complianceResult.rto_failed =
                complianceList.Where(x => x.rto_status != JobResult.Success).Count();

            return complianceResult;
        }

        /// <summary>
        /// Both route segments are optional; a missing segment reaches ReportHelper as null.
        /// </summary>
        [Route("api/jobs/compliance/send_mail/{email?}/{job_name?}")]
        [HttpGet]
        public HttpResponseMessage SendComplianceMail(string email = null, string job_name = null)
        {
            ReportHelper.SendComplianceReport(email, job_name);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [Route("api/jobs/compliance/{jobId}")]
        [HttpGet]
        public HttpResponseMessage GetCompliance(int jobId)
        {
            //get the job if its compliance is enabled
            job job = _context.jobs.Include(x => x.vms)
                .Include(x => x.profile)
                .Where(j => j.profile.is_compliance_enabled)
                .FirstOrDefault(x => x.id == jobId);

            if (job == null)
            {
                return Request.CreateResponse(HttpStatusCode.NotFound,
                    string.Format("Cant find job ({0}), it doesnt exist.", jobId));
            }

            // Unlike the list endpoints, this returns per-VM compliance through
            // GetJobVmCompliance.
            var complianceResult = job.GetJobVmCompliance();
            
            return Request.CreateResponse(HttpStatusCode.OK, complianceResult);
        }

        /// <summary>
        /// Raises a test exception
        /// </summary>
        /// <returns></returns>
        [Route("api/jobs/exception")]
        [HttpGet]
        public HttpResponseMessage RaiseException()
        {
            // Always throws, so the service's handling of unhandled exceptions can be exercised on
            // purpose.
            throw new Exception("raise_exception test");
        }

        protected override void Dispose(bool disposing)
        {
            // The per-instance context is released only on an explicit dispose, not from a
            // finalizer path.
            if (disposing && _context != null)
                _context.Dispose();
            base.Dispose(disposing);
        }

        #region Private Methods

        /// <summary>
        /// Maps a RunJobResult to a response whose body is always the result's string value. OK
        /// gives 200, Error_InProgress gives 409, Cancelled gives 204 with that body still set, and
        /// any other value gives 500.
        /// </summary>
        private static HttpResponseMessage CommonMessage(RunJobResult jr)
        {
            HttpResponseMessage message;
            switch (jr)
            {
                case RunJobResult.OK:
                    message = new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        Content = new StringContent(jr.GetStringValue())
                    };
                    break;

                case RunJobResult.Error_InProgress:
                    message = new HttpResponseMessage(HttpStatusCode.Conflict)
                    {
                        Content = new StringContent(jr.GetStringValue())
                    };
                    break;

                case RunJobResult.Cancelled:
                    message = new HttpResponseMessage(HttpStatusCode.NoContent)
                    {
                        Content = new StringContent(jr.GetStringValue())
                    };

                    break;

                default:
                    message = new HttpResponseMessage(HttpStatusCode.InternalServerError)
                    {
                        Content = new StringContent(jr.GetStringValue())
                    };
                    break;
            }

            return message;
        }

        #endregion
    }
}
