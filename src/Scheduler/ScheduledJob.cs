/*
 * A Quartz job that reads the jobid stored by JobScheduler.AddJobSchedule and starts that job as a
 * Backup through JobManager.RunJob, finishing synchronously.
 */
using Quartz;
using rdrd.JobManagers;
using System.Linq;
using System.Threading.Tasks;
using zenmerio.rdr.common;

namespace rdrd.Scheduler
{
    public class ScheduledJob : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            JobDataMap data = context.JobDetail.JobDataMap;
            var kv = data.FirstOrDefault(x => x.Key == "jobid");
            int.TryParse(kv.Value.ToString(), out int jobid);

            Logger.Information("Run Scheduled Job: " + data["jobid"]);

            // The RunJobResult is discarded.
            JobManager.RunJob(jobid, zenmerio.rdr.domain.models.JobOperationType.Backup);
            return Task.CompletedTask;
        }
    }
}
