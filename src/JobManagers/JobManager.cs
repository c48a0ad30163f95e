/*
 * Starts rdrjob.exe child processes and talks to running ones over HTTP on localhost. Before
 * starting a job, RunJob checks for an existing process through GetRunningJobs and checks the
 * license through UebWrapper; every refusal or failure is written as a job_session row.
 * GetRunningJobs finds jobs by scanning processes: /proc command lines of mono processes on Unix,
 * or WMI on Windows. It reads the job id and operation back from the arguments that RunJob passes.
 * Monitor, pause, resume, cancel and status requests go to a port derived from the job id, so a
 * job is reachable only while its process shows up in that scan.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using rdrd.DAL;
using rdrjob.Management;
using zenmerio.rdr.common;
using zenmerio.rdr.domain.dtos;
using zenmerio.rdr.domain.models;
using zenmerio.rdr.ueb;

namespace rdrd.JobManagers
{
    public static class JobManager
    {
        // apiUri - Define the API route here such as api/monitor, api/cancel, api/pause, etc
        // Use '/' as the first character 
        // Call execute method with the uri (route)
        private const string _apiUri = "api/jobs/";
        // Internal microPort used by rdrd and jobs. port = 2000+jobId (Room for 65,535-2,000 (63,535) concurrent jobs)
        private const int _port = 2000;

        /// <summary>
        /// Runs a job: Checks license and runs job; sets session values based on output
        /// </summary>
        public static RunJobResult RunJob(int jobid, JobOperationType jobOperationType)
        {
            try
            {
                // check to see if job is already running and just return if it is
                JobProcessDto jobprDto = GetRunningJobs(null, true).FirstOrDefault(x => x.JobId == jobid);
                if (jobprDto != null)
                {
                    // log this session in the job_session table to record the schedule attempt occurred and it's already running
                    try
                    {
                        using (RdrContext context = new RdrContext())
                        {
                            // A Skipped row whose start and end times are both now records that
                            // the attempt happened while another run was active.
                            context.job_sessions.Add(new job_session
                            {
                                job_id = jobid,
                                start_time = DateTime.Now,
                                end_time = DateTime.Now,
                                result = JobResult.Skipped,
                                debug_trace = null,
                                detail = null,
                                operation = jobOperationType
                            });
                            context.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure to log the session is swallowed so the caller still gets
                        // JobIsAlreadyRunning.
                        Logger.Error(ex);
                    }
                    return RunJobResult.JobIsAlreadyRunning;
                }

                using (var ueb = new UebWrapper())
                {
                    if (!ueb.CheckRdrLicense())
                    {
                        // The JobStep is serialized into detail so the Failed session row carries
                        // the reason.
                        JobStep jobStep = new JobStep
                        {
                            StartTime = DateTime.Now,
                            EndTime = DateTime.Now,
                            Result = JobResult.Failed,
                            Description = "UB/RS not licensed to run this job or license expired."
                        };

                        using (RdrContext context = new RdrContext())
                        {
                            try
                            {
                                context.job_sessions.Add(new job_session
                                {
                                    job_id = jobid,
                                    start_time = DateTime.Now,
                                    end_time = DateTime.Now,
                                    result = JobResult.Failed,
                                    debug_trace = null,
                                    detail = jobStep.ToJsonSerialized(),
                                    operation = jobOperationType
                                });
                                context.SaveChanges();
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                            }
                        }
                        return RunJobResult.RdrNotLicensed;
                    }
                }

                // rdrjob.exe is expected next to the executing assembly, and that directory is
                // also used as its working directory.
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Arguments become "jobid operation", for example "7 Backup" for job 7.
                // GetRunningJobs parses these two tokens back out of the command line, so changing
                // their order or count breaks job discovery.
                ProcessStartInfo info = new ProcessStartInfo(Path.Combine(path, "rdrjob.exe"))
                {
                    WorkingDirectory = path,
                    Arguments = jobid + " " + jobOperationType,
                    UseShellExecute = false,
                    RedirectStandardInput = true
                };

                // The method does not wait for the child process. Success only means it was
                // launched; if Process.Start returns null, nothing is logged and Success is still
                // returned.
                Process process = Process.Start(info);

                if (process != null)
                {
                    Logger.Information($"Started job: ({jobid}) processId: ({process.Id})");
                }

                return RunJobResult.Success;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any exception above, such as a missing rdrjob.exe, ends here and is stored as a
                // Failed session with the full exception message.
                JobStep jobStep = new JobStep
                {
                    StartTime = DateTime.Now,
                    EndTime = DateTime.Now,
                    Result = JobResult.Failed,
                    Description = ex.GetFullMessage()
                };

                using (RdrContext context = new RdrContext())
                {
                    try
                    {
                        context.job_sessions.Add(new job_session
                        {
                            job_id = jobid,
                            start_time = DateTime.Now,
                            end_time = DateTime.Now,
                            result = JobResult.Failed,
                            debug_trace = null,
                            detail = jobStep.ToJsonSerialized(),
                            operation = jobOperationType
                        });
                        context.SaveChanges();
                    }
                    catch (Exception ex2)
                    {
                        // An error while saving the failure row is only logged, so Failure is
                        // still returned.
                        Logger.Error(ex2);
                    }
                }
                return RunJobResult.Failure;
            }
        }
        
        /// <summary>
        /// Monitors the job (progress, objects completed, objects left to complete, etc)
        /// </summary>
        public static JobMonitorDto MonitorJob(int jobId)
        {
            // see if job is running via process list. If not running throw an RDRException NotFound
            if (GetRunningJobs(null, true).All(x => x.JobId != jobId))
                throw new RDRException("Job is not running", HttpStatusCode.NotFound);

            int port = _port + jobId;
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri("http://localhost:" + port);
                httpClient.DefaultRequestHeaders.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // .Result blocks until the reply arrives. A non-OK status falls through to return
                // null, while connection errors propagate because this method has no try block.
                var httpResponse = httpClient.GetAsync(_apiUri + "monitor").Result;
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                    return httpResponse.Content.ReadAsAsync<JobMonitorDto>().Result;
            }

            return null;
        }

        /// <summary>
        /// Sends a pause call to the job. The job will pause at the next checkpoint
        /// </summary>
        /// <param name="jobId">jobId</param>
        public static RunJobResult PauseJob(int jobId)
        {
            // Pause and resume are sent as GET; Execute first confirms that the job's process is
            // running.
            return Execute(jobId, _apiUri + "pause", HttpMethod.Get);
        }

        /// <summary>
        /// Sends a resume call to the job. The job, if paused will resume where it left off
        /// </summary>
        /// <param name="jobId">jobId.</param>
        public static RunJobResult ResumeJob(int jobId)
        {
            return Execute(jobId, _apiUri + "resume", HttpMethod.Get);
        }

        /// <summary>
        /// Sends a cancel call to the job. The job will exit at the next checkpoint
        /// </summary>
        /// <param name="jobId">jobId.</param>
        public static RunJobResult CancelJob(int jobId)
        {
            // Cancel is sent as DELETE, the only other verb Execute handles.
            return Execute(jobId, _apiUri + "cancel", HttpMethod.Delete);
        }

        /// <summary>
        /// Gets all running jobs (Job Id, PID, operation type and name) by process
        /// The names are pulled from the passed in Dictionary. The key is the Job Id and the value is the Job Name.
        /// </summary>
        /// <param name="noStatus">If false, each job is called to determine the job status</param>
        public static List<JobProcessDto> GetRunningJobs(Dictionary<int, string> jobs, bool noStatus = false)
        {
            string application_name = "rdrjob.exe";
            // On Unix, rdrjob.exe runs under mono, so its process name is mono and the real
            // executable has to be read from the command line.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                ConcurrentBag<JobProcessDto> active_jobs = new ConcurrentBag<JobProcessDto>();
                List<int> monoPIDs = new List<int>();
                try
                {

                    var processes = Process.GetProcesses();
                    foreach (var process in processes)
                    {
                        // Reading ProcessName can throw for a process that has already exited; the
                        // empty catch skips just that process.
                        try
                        {
                            if (process.ProcessName.Contains("mono"))
                            {
                                monoPIDs.Add(process.Id);
                            }
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                // The PIDs are inspected in parallel, so results go into a ConcurrentBag. The
                // returned list has no fixed order, and GetJobStatus may run for several jobs at
                // once.
                Parallel.ForEach(monoPIDs, (int p) =>
                {
                    try
                    {
                        // /proc/<pid>/cmdline separates arguments with NUL bytes.
                        // "mono\0/opt/rdr/rdrjob.exe\07\0Backup\0" splits into [mono,
                        // /opt/rdr/rdrjob.exe, 7, Backup], so index 1 is the executable, 2 the job
                        // id and 3 the operation.
                        string commandLine = File.ReadAllText("/proc/" + p + "/cmdline");
                        var split = commandLine.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        // A process that exits, or has too few arguments, throws here; the empty
                        // catch below drops it from the result.
                        string executable = split[1];
                        if (executable.Contains(application_name))
                        {
                            // An unparseable job id leaves jobid at 0.
                            int.TryParse(split[2], out int jobid);
                            var value = string.Empty;
                            if (jobs != null)
                                value = jobs.FirstOrDefault(f => f.Key == jobid).Value;

                            active_jobs.Add(new JobProcessDto()
                            {
                                Pid = p.ToString(CultureInfo.InvariantCulture),
                                JobId = jobid,
                                Operation = split[3],
                                Status = (noStatus) ? string.Empty : GetJobStatus(jobid),
                                Name = value
                            });
                        }
                    }
                    catch { }
                });
                return active_jobs.ToList();
            }
            else
            {
                List<JobProcessDto> active_jobs = new List<JobProcessDto>();
                // WMI matches processes by image name. The job id and operation are the last two
                // tokens of the command line, after the executable's path.
                string queryString = string.Format("SELECT * FROM Win32_Process Where Name='{0}'", application_name);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(queryString);
                foreach (ManagementObject mo in searcher.Get().Cast<ManagementObject>())
                {
                    var commandLine = mo["CommandLine"].ToString();
                    // Splitting on spaces breaks a quoted path that contains spaces. Reading from
                    // the end still works: for "\"C:\\Program Files\\rdr\\rdrjob.exe\" 7 Backup"
                    // the last two tokens are 7 and Backup.
                    var cmdLine = commandLine.Split(' ').Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
                    int.TryParse(cmdLine[cmdLine.Length - 2], out int jobid);
                    var value = string.Empty;
                    if (jobs != null)
                        value = jobs.FirstOrDefault(f => f.Key == jobid).Value;
                    active_jobs.Add(new JobProcessDto()
                    {
                        Pid = mo["ProcessId"].ToString(),
                        JobId = jobid,
                        Operation = cmdLine[cmdLine.Length - 1],
                        Status = (noStatus) ? string.Empty : GetJobStatus(jobid),
                        Name = value
                    });
                }
                return active_jobs;
            }
        }

        #region private methods

        /// <summary>
        /// Returns the job's reply body with quotes stripped, so a JSON string "\"X\"" becomes X. A
        /// non-success status or any exception, including a refused connection, returns the text
        /// "Failure".
        /// </summary>
        private static string GetJobStatus(int jobId)
        {
            try
            {
                int port = _port + jobId;
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri("http://localhost:" + port);
                    httpClient.DefaultRequestHeaders.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    
                    var httpResponse = httpClient.GetAsync(_apiUri + "status").Result;
                    if (!httpResponse.IsSuccessStatusCode)
                        return RunJobResult.Failure.ToString();

                    return httpResponse.Content.ReadAsStringAsync().Result.Replace("\"", "");
                }
            }
            catch
            {
                return RunJobResult.Failure.ToString();
            }
        }

        /// <summary>
        /// Returns JobNotRunning when no rdrjob process has this id; otherwise it sends the request
        /// to the job's port and returns Success only for HTTP 200.
        /// </summary>
        private static RunJobResult Execute(int jobId, string uri, HttpMethod method)
        {
            try
            {
                var runningJobs = GetRunningJobs(null, true);

                if (runningJobs.All(x => x.JobId != jobId))
                {
                    Logger.Information("Job is not running " + jobId);
                    return RunJobResult.JobNotRunning;
                }

                int port = _port + jobId;
                Task<HttpResponseMessage> httpCall = null;
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri("http://localhost:" + port);
                    httpClient.DefaultRequestHeaders.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    
                    // Only Get and Delete start a request. Any other method leaves httpCall null,
                    // and the resulting exception is caught and returned as Failure.
                    if (method == HttpMethod.Get)
                        httpCall = httpClient.GetAsync(uri);
                    if (method == HttpMethod.Delete)
                        httpCall = httpClient.DeleteAsync(uri);
  
                    // The result is awaited inside the using block so the client is not disposed
                    // before the reply arrives.
                    return httpCall.Result.StatusCode != HttpStatusCode.OK ? RunJobResult.Failure : RunJobResult.Success;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return RunJobResult.Failure;
            }
        }
        #endregion
    }
}
