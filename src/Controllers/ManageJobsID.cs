/*
 * Gives a new job the lowest positive id missing from the jobs table, or one past the highest,
 * then adds and saves it.
 */
using rdrd.DAL;
using System.Linq;
using zenmerio.rdr.domain.models;
using zenmerio.rdr.common;
using Serilog;

namespace rdrd.Controllers
{
    static class ManageJobsID
    {
        private static readonly object _idLock = new object();

        public static job CreateJob(job job, RdrContext context)
        {
            // Held through SaveChanges so two calls in this process cannot pick the same id.
            lock (_idLock)
            {
                //create new job id

                var ids = context.jobs.Select(x => x.id).ToArray();

                if (ids.Any())
                {
                    var range = Enumerable.Range(1, ids.Max()).ToArray();
                    // For ids {1,2,4} the gap 3 is chosen; for {1,2,3} nothing is missing, so the
                    // job gets 4.
                    var missing = range.Except(ids).ToArray();
                    if (ids.Length > 0 && missing.Length == 0)
                    {
                        job.id = ids.Max() + 1;
                    }
                    else if (missing.Length > 0)
                    {
                        job.id = missing.Min();
                    }
                    else job.id = 1;
                }
                else job.id = 1;

                context.jobs.Add(job);
                context.SaveChanges();

                return job;
            }
        }
    }
}
