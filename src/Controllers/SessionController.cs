/*
 * Serves job session records over HTTP. Each controller instance opens one RdrContext and uses it
 * in every action, and the explicit Dispose releases it. Sessions can be read singly, listed
 * newest first with their job names, or created. Creating a session that is not Replicated and has
 * detail text also sends an alert mail. Debug traces are stored as file paths, which
 * StringDebugtrace resolves under the entry assembly's folder before reading. Test-run statistics
 * are counted per job, either for one job or for every job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using zenmerio.rdr.domain.dtos;
using zenmerio.rdr.domain.models;
using rdrd.DAL;
using rdrd.Tools;
using zenmerio.rdr.common;

namespace rdrd.Controllers
{
    /// <summary>
    /// Session controller
    /// </summary>
    public class SessionController : ApiController, IDisposable
    {
        /// <summary>
        /// Shared by all actions of this instance and disposed in IDisposable.Dispose, so entities
        /// must be read before the controller is disposed.
        /// </summary>
        private readonly RdrContext _context = new RdrContext();

        /// <summary>
        /// Gets the session by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        [Route("api/sessions/{id}")]
        [HttpGet]
        public HttpResponseMessage Get(Int32 id)
        {
            // FirstOrDefault yields null when no row has this id, which leads to the 404 below.
            var session = _context.job_sessions.FirstOrDefault(x=>x.id == id);
            if (null == session)
                return Request.CreateResponse(HttpStatusCode.NotFound,
                    $"Cant find session ({id}), it doesnt exist.");
            return Request.CreateResponse(HttpStatusCode.OK, session);
        }

        /// <summary>
        /// Gets the all.
        /// </summary>
        /// <param name="limit">The limit.</param>
        /// <param name="start_date">The start date.</param>
        /// <param name="end_date">The end date.</param>
        /// <param name="is_all_properties">The is all properties.</param>
        /// <returns></returns>
        [Route("api/sessions")]
        [HttpGet]
        public HttpResponseMessage GetAll(int limit = 250, DateTime? start_date = null, DateTime? end_date = null, bool is_all_properties = false)
        {
            if (!start_date.HasValue)
            {
                // With no start date there is no lower bound.
                start_date = DateTime.MinValue;
            }
            // The initial DateTime.Now is always replaced by one of the two branches below.
            DateTime end_date_limit = DateTime.Now;
            if (!end_date.HasValue)
            {
                end_date_limit = DateTime.MaxValue;
            }
            else
            {
                // Makes the end date inclusive for the whole day: any time on that day becomes the
                // next midnight minus 1 ms, i.e. 23:59:59.999 of the same day.
                end_date_limit = end_date.Value.Date.AddDays(1).AddMilliseconds(-1);
                
            }

            // Both branches use the same inner join, date filter, newest-first order and
            // Take(limit), so the newest limit sessions are returned. Sessions whose job_id
            // matches no job are left out. The all-properties branch also returns debug_trace and
            // detail.
            if (is_all_properties)
                return Request.CreateResponse(HttpStatusCode.OK,
                    _context.job_sessions.Join(_context.jobs, s => s.job_id, j => j.id,
                        (s, j) => new { s, j }).Where(h => h.s.start_time >= start_date && h.s.start_time <= end_date_limit).OrderByDescending(w => w.s.start_time).
                    Select(h => new
                    {
                        id = h.s.id,
                        job_id = h.s.job_id,
                        start_time = h.s.start_time,
                        end_time = h.s.end_time,
                        result = h.s.result,
                        operation = h.s.operation,
                        job_name = h.j.name,
                        debug_trace = h.s.debug_trace,
                        detail = h.s.detail
                    }).Take(limit));
            else
                return Request.CreateResponse(HttpStatusCode.OK,
                    _context.job_sessions.Join(_context.jobs, s => s.job_id, j => j.id,
                        (s, j) => new { s, j }).Where(h => h.s.start_time >= start_date && h.s.start_time <= end_date_limit).OrderByDescending(w => w.s.start_time).
                    Select(h => new
                    {
                        id = h.s.id,
                        job_id = h.s.job_id,
                        start_time = h.s.start_time,
                        end_time = h.s.end_time,
                        result = h.s.result,
                        operation = h.s.operation,
                        job_name = h.j.name
                    }).Take(limit));
        }

        /// <summary>
        /// Add a new session.
        /// </summary>
        [Route("api/sessions")]
        [HttpPost]
        public HttpResponseMessage PostMember(job_session session)
        {
            // The session is saved before any alert, so a mail failure cannot undo the insert.
            _context.job_sessions.Add(session);
            _context.SaveChanges();
            // Alerts only when the result is not Replicated and there is detail text to send. A
            // non-replicated session with empty detail sends nothing.
            if (session.result != JobResult.Replicated && !string.IsNullOrEmpty(session.detail))
            {
                //only alert for failure or warning (non replicated)
                try
                {
                    //send email
                    ReportHelper.SendJobDetailMail(session.job_id, session.operation, session.result, session.start_time,
                        session.detail, StringDebugtrace(session.debug_trace));
                }
                catch (Exception ex)
                {
                    // Mail errors are logged and swallowed, so the POST still answers 201 with the
                    // saved session.
                    Logger.Error(ex);
                }
            }
            return Request.CreateResponse(HttpStatusCode.Created, session);
        }
        /// <summary>
        /// Gets the debug trace.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        /// <exception cref="System.Web.Http.HttpResponseException">
        /// </exception>
        [Route("api/sessions/debugtrace/{id:min(1)}")]
        [HttpGet]
        public string GetDebugTrace(int id)
        {
            // The route constraint min(1) keeps ids below 1 from reaching this action.
            var session = _context.job_sessions.FirstOrDefault(w => w.id == id);
            // The return type is string, so a missing session is reported by throwing rather than
            // by returning a response.
            if (session == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);
            return StringDebugtrace(session.debug_trace);
        }
        
        /// <summary>
        /// Gets the by job id.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns></returns>
        [Route("api/sessions/job/{jobId}")]
        [HttpGet]
        public IEnumerable<job_session> GetByJobId(int jobId)
        {
            // Results are filtered by job but not ordered.
            return _context.job_sessions.Where(w => w.job_id == jobId);
        }
        /// <summary>
        /// Gets the last session by job id.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns></returns>
        [Route("api/sessions/job/{jobId}/last")]
        [HttpGet]
        public job_session GetLastByJobId(int jobId)
        {
            // Null when the job has no sessions; otherwise the one with the latest start_time.
            return
                _context.job_sessions.Where(w => w.job_id == jobId).OrderByDescending(o => o.start_time).FirstOrDefault
                    ();
        }

        /// <summary>
        /// Gets the stats by job.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <param name="days">The days.</param>
        /// <returns></returns>
        [Route("api/sessions/job/{jobid}/teststats/{days:int?}")]
        [HttpGet]
        public SessionStatsDto GetStatsByJobIdDays(int jobId, int days = 0)
        {
            // Because express is a Func, Where binds to Enumerable.Where, so filtering and
            // grouping run in memory over every session row read from the context.
            Func<job_session, bool> express = w => w.job_id == jobId && w.operation == JobOperationType.Test;
            if (days > 0)
            {
                // Cutoff is midnight today minus days: with days 7, sessions from the start of the
                // day seven days ago on are counted. A days value of 0 or less keeps every date.
                var date = DateTime.Today.AddDays(-days);
                express = w => w.job_id == jobId && w.operation == JobOperationType.Test && w.start_time >= date;
            }
            // Grouping on start_time plus the result flags counts sessions with the same start
            // time and result only once. Results other than Ok, Warn or Fail give a group with all
            // flags false, which no counter includes.
            var group = _context.job_sessions.Where(express).GroupBy(g => new
            {
                g.start_time,
                ok = g.result == JobResult.Ok,
                warn = g.result == JobResult.Warn,
                fail = g.result == JobResult.Fail
            });

            
            // group is deferred, so each of the three Count calls enumerates the session set
            // again.
            return new SessionStatsDto
            {
                Successful = group.Count(w => w.Key.ok),
                Warning = group.Count(w => w.Key.warn),
                Failed = group.Count(w => w.Key.fail)
            };
        }
        /// <summary>
        /// Gets the stats by days.
        /// </summary>
        /// <param name="days">The days.</param>
        /// <returns></returns>
        [Route("api/sessions/teststats/{days:int?}")]
        [HttpGet]
        public IList<JobsStatsDto> GetStats(int days = 0)
        {
            // Same cutoff rule as GetStatsByJobIdDays, but across all jobs.
            Func<job_session, bool> express = w => w.operation == JobOperationType.Test;
            if (days > 0)
            {
                var date = DateTime.Today.AddDays(-days);
                express = w => w.operation == JobOperationType.Test && w.start_time >= date;
            }
            // Loading every job first gives jobs without test sessions a row of zeros.
            var JobList =
                _context.jobs.Select(s => new
                {
                    id = s.id,
                    name = s.name
                }).ToList();
            // Job id is part of the key so the shared grouping can be split per job. ToList
            // materializes it once for the per-job counts below.
            var group = _context.job_sessions.Where(express).GroupBy(g => new
            {
                id = g.job_id,
                g.start_time,
                ok = g.result == JobResult.Ok,
                warn = g.result == JobResult.Warn,
                fail = g.result == JobResult.Fail
            }).ToList();
            var result = new List<JobsStatsDto>();
            // Each job scans the whole grouped list three times, so the work grows with jobs times
            // groups.
            JobList.ForEach(f =>
            {
                result.Add(new JobsStatsDto
                {
                    JobId = f.id,
                    Name = f.name,
                    Successful = group.Count(w => w.Key.ok && w.Key.id == f.id),
                    Warning = group.Count(w => w.Key.warn && w.Key.id == f.id),
                    Failed = group.Count(w => w.Key.fail && w.Key.id == f.id)
                });
            });
            // One entry per job, in the order the jobs query returned them.
            return result;
        }

        /// <summary>
        /// String the debugtrace.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private string StringDebugtrace(string path)
        {
            // A session stored without a trace has none to read.
            if (path == null)
                return string.Empty;
            // Base folder is the entry assembly's directory, with "/" used when GetDirectoryName
            // returns null.
            var baseDir = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? "/");
            // A relative path is resolved against the base folder. An absolute path makes Combine
            // return it unchanged, and the prefix check then decides.
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, path));
            // The trailing separator makes the check require a location inside the folder: with
            // base /app, /application/x does not match the prefix /app/.
            var basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDir
                : baseDir + Path.DirectorySeparatorChar;
            // Paths outside the base folder give an empty string, the same as a missing file. The
            // comparison ignores case.
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            var file = new FileInfo(fullPath);
            if (file.Exists)
            {
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using (var reader = new StreamReader(file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    return reader.ReadToEnd();
                }
            }
            // A missing file yields an empty trace rather than an error.
            return string.Empty;
        }

        /// <summary>
        /// Reached through the IDisposable interface and releases the context created for this
        /// instance.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (null != _context)
                _context.Dispose();
        }
    }
}
