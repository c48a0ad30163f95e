/*
 * Quartz job that sends the compliance report, but only after the license check passes.
 */
using System;
using System.Threading.Tasks;
using rdrd.Tools;
using zenmerio.rdr.common;
using zenmerio.rdr.ueb;

namespace rdrd.Scheduler
{
    public class ScheduledReport : Quartz.IJob
    {
        public Task Execute(Quartz.IJobExecutionContext context)
        {

            using (var ueb = new UebWrapper())
            {
                // An unlicensed run ends quietly without logging, and the wrapper is disposed
                // before any report work.
                if (ueb.CheckRdrLicense() == false)
                {
                    return Task.CompletedTask;
                }
            }

            Logger.Information("Send Compliance Report");
            try
            {
                // A failure here is logged, and the job still reports success to the scheduler.
                ReportHelper.SendComplianceReport(null, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return Task.CompletedTask;
        }
    }
}
