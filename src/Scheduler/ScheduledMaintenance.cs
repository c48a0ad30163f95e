/*
 * Deletes old rows from job_sessions and old files from the logs folder, logging the start and end
 * of each step. Both steps use one retention window in days, taken from the "sessionretained" app
 * setting. Each step has its own try block, so a database failure is logged and the file cleanup
 * still runs.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using zenmerio.rdr.common;
using rdrd.DAL;

namespace rdrd.Scheduler
{
    public class ScheduledMaintenance : Quartz.IJob
    {
        public Task Execute(Quartz.IJobExecutionContext context)
        {

            Logger.Information("Start Maintenance RDR");

            Logger.Information("Start Remove old sessions");
            int sessionretained = 0;
            int.TryParse(ConfigurationManager.AppSettings["sessionretained"], out sessionretained);
            // TryParse leaves 0 when the setting is missing or unparsable, so that case and any
            // negative value fall back to 30 days.
            if (sessionretained <= 0) { sessionretained = 30; }
            Logger.Information($"Session Retained: {sessionretained}");

            try
            {
                // The cutoff is midnight today minus the window, so with 30 days on the 31st,
                // sessions starting before the 1st at 00:00 are removed.
                var dt = DateTime.Today.AddDays(-sessionretained);
                using (var rdr = new RdrContext())
                {

                    // Remove old sessions
                    rdr.job_sessions.Where(w => w.start_time < dt).ToList().ForEach(f => rdr.Entry(f).State = Microsoft.EntityFrameworkCore.EntityState.Deleted);

                    // Every matching session is marked Deleted first and then removed in this one
                    // save.
                    rdr.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            Logger.Information("End Remove old sessions");

            Logger.Information("Start Remove old log files");

            try
            {
                var dir = Environment.CurrentDirectory + "/logs/";
                // Removes any "/_Stateless" segment from the working directory path before looking
                // for the logs folder.
                dir = dir.Replace("/_Stateless", "");

                if (Directory.Exists(dir))
                {
                    var d = new DirectoryInfo(dir);
                    var Files = d.GetFiles();
                    // Age is counted in whole days of local time, so with a window of 30, a file
                    // created 30 days and 2 hours ago is deleted. A file that fails to delete is
                    // skipped and the rest are still tried.
                    Files.Where(w => (DateTime.Now - w.CreationTime).Days >= sessionretained).ToList().ForEach(f => { try { f.Delete(); } catch (Exception) { } });
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            Logger.Information("End Remove old log files");

            Logger.Information("End Maintenance RDR");
            return Task.CompletedTask;

        }

    }
}
