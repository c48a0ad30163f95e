using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using zenmerio.rdr.domain.models;
using zenmerio.rdr.domain.dtos;
using zenmerio.rdr.common;
using Microsoft.EntityFrameworkCore;

namespace rdrd.Tools
{
    /// <summary>
    /// Builds and sends the HTML report mails; the SMTP settings and the send itself come from the
    /// MailHelper base.
    /// </summary>
    internal class ReportHelper : MailHelper
    {
        /// <summary>
        /// We use this method to send an email compliance report of all vms protected in all enabled jobs.
        /// </summary>
        public static void SendComplianceReport(string email = null, string job_name = null)
        {
            //Get a list of vm jobs status.
            var complianceVmsReport = GetComplianceVmsReport(job_name);

            //Get jobs summary.
            var complianceTotalJobs = GetComplianceJobsReport(complianceVmsReport);

            //Get sessions summary.
            var complianceTotalSessions = GetSessionsReport(job_name);

            var to = email;

            //Get the UEB data to send the email.
            var UebSmtp = GetSmtpConfig();

            // Without an SMTP config or a compliance recipient, nothing is sent. The database and
            // session queries above have already run by then.
            if (UebSmtp != null && !string.IsNullOrEmpty(UebSmtp.ComplianceReport))
            {
                var fqdn = new zenmerio.rdr.ueb.UebWrapper().GetApplianceFqdn();
                string from = string.Format("root@{0}", fqdn);
                string assetTag = new zenmerio.rdr.ueb.UebWrapper().GetAssetTag();
                string assetTagMessage = string.Format("System: {0} <br>Asset: {1}", fqdn, assetTag);
                string text = string.Format(Resources.Templates.Compliance_Report, assetTagMessage, GetCurrentRecoveryReadiness(complianceTotalJobs), GetSessionsTotal(complianceTotalSessions), GetJobs(complianceVmsReport), Resources.Titles.ReportRegards, Resources.Titles.ReportRegardsName);

                // An explicit address replaces the configured compliance recipient.
                to = email == null ? UebSmtp.ComplianceReport : email;
                SendMail(UebSmtp.Smtp, UebSmtp.User, UebSmtp.Password, to, string.Format("[{0}] Zenmerio Compliance Report", fqdn), text, from);
            }
        }

        /// <summary>
        /// We use this method to send an email with the run detail of job.
        /// </summary>
        public static void SendJobDetailMail(int jobId, JobOperationType jobOperationType, JobResult jobResult, DateTime jobStartTime, string job, string debugTrace)
        {
            var UebSmtp = GetSmtpConfig();

            // Sending depends on the Schedule setting, and the mail goes to the Schedule address.
            if (UebSmtp != null && !string.IsNullOrEmpty(UebSmtp.Schedule))
            {
                string jobName;

                var fqdn = new zenmerio.rdr.ueb.UebWrapper().GetApplianceFqdn();
                string from = string.Format("root@{0}", fqdn);

                using (var dbContext = new DAL.RdrContext())
                {
                    // First throws if no job has this id, so no mail goes out for an unknown job.
                    jobName = dbContext.jobs.First(x => x.id == jobId).name;
                }

                string assetTag = new zenmerio.rdr.ueb.UebWrapper().GetAssetTag();
                string assetTagMessage = string.Format("System: {0} <br>Asset: {1}", fqdn, assetTag);
                string text = string.Format(Resources.Templates.Job_Run, assetTagMessage, GetHead(jobId, jobName, jobOperationType, jobStartTime), GetJobRunDetails(job.ToJsonDeserialized<JobDetailDto>()), Resources.Titles.ReportRegards, Resources.Titles.ReportRegardsName);

                // Line endings in the trace are changed from CRLF to LF before it is attached as
                // DebugTrace.txt. A null trace throws here.
                SendMail(UebSmtp.Smtp, UebSmtp.User, UebSmtp.Password, UebSmtp.Schedule, string.Format("[{0}] Zenmerio {1} Report ({2}) - {3}", fqdn, jobOperationType, jobResult, jobName), text, from, debugTrace.Replace("\r\n", "\n"), "DebugTrace.txt", "text/plain");
            }
        }

        /// <summary>
        ///  We use this method to get the compliance status of the vms of all enabled jobs.
        /// </summary>
        private static List<JobVmComplianceDto> GetComplianceVmsReport(string job_name = null)
        {
            using (var dbContext = new DAL.RdrContext())
            {
                // Only enabled jobs are read, with their vms and profile loaded in the same query.
                var jobs = dbContext.jobs.Include(x => x.vms).Include(x => x.profile).Where(w => w.is_enabled == true).ToList();

                if (job_name != null)
                {
                    // The name filter runs in memory and is a case-insensitive prefix match: "web"
                    // matches "WebFarm". Null means no filter. The same rule is applied to session
                    // names in GetSessionsReport.
                    jobs = jobs.Where(j => j.name.ToLower().StartsWith(job_name.ToLower())).ToList();
                }

                var complianceVms = jobs.SelectMany(j => j.GetJobVmCompliance()).ToList();

                return complianceVms;
            }
        }

        /// <summary>
        /// We use this method to get the total jobs compliance.
        /// </summary>
        private static SummaryDTO GetComplianceJobsReport(List<JobVmComplianceDto> compliancevms)
        {
            var complianceJobsReport = new SummaryDTO();

            var jobgroups = compliancevms.GroupBy(g => g.job_id);

            foreach (var jobgroup in jobgroups)
            {
                // Each job is counted once, from its VMs. The job is a success only when every VM
                // has both RPO and RTO Ok. Otherwise, one VM with a warning and no error of its own
                // makes it a warning. Anything else, including a job whose VMs only have Skip,
                // counts as failed.
                if (jobgroup.All(a => a.rpo_status == JobResult.Ok && a.rto_status == JobResult.Ok))
                {
                    complianceJobsReport.Success += 1;
                }
                else if (jobgroup.Any(a => (a.rpo_status == JobResult.Warning || a.rto_status == JobResult.Warning) && (a.rpo_status != JobResult.Error && a.rto_status != JobResult.Error)))
                {
                    complianceJobsReport.Warning += 1;
                }
                else
                {
                    complianceJobsReport.Failed += 1;
                }
            }

            return complianceJobsReport;

        }

        /// <summary>
        /// We use this method to get the total sessions compliance.
        /// </summary>
        private static SummaryDTO GetSessionsReport(string job_name = null)
        {
            var statsDto = new SummaryDTO();
            
            using (var controller = new Controllers.SessionController())
            {
                var complianceTotalSessions = controller.GetStats(0).ToList();

                if (job_name != null)
                {
                    // Session names are filtered in memory after all stats are fetched, matching
                    // the job filter so both sections cover the same jobs.
                    complianceTotalSessions = complianceTotalSessions.Where(j => j.Name.ToLower().StartsWith(job_name.ToLower())).ToList();
                }

                statsDto.Failed = complianceTotalSessions.Sum(s => s.Failed);
                statsDto.Success = complianceTotalSessions.Sum(s => s.Successful);
                statsDto.Warning = complianceTotalSessions.Sum(s => s.Warning);
            }

            return statsDto;
        }

        /// <summary>
        /// We use this method to create the html body of email report of Job
        /// </summary>
        private static StringBuilder GetHead(int jobId, string jobName, JobOperationType jobOperationType, DateTime startTime)
        {
            var emailHead = new StringBuilder();
            // Elapsed time uses local time, so startTime must be local as well. Days are shown
            // separately, so runs over 24 hours read like "1d 2h 3m 4s".
            var jobtime = DateTime.Now - startTime;

            emailHead.AppendFormat(Resources.Templates.Job_Head, string.Format("{0} {1}", jobOperationType, Resources.Titles.Report), jobName, startTime, string.Format("{0}d {1}h {2}m {3}s", jobtime.Days, jobtime.Hours, jobtime.Minutes, jobtime.Seconds));

            return emailHead;
        }

        /// <summary>
        /// We use this method to create the html body of email report of Job details
        /// </summary>
        private static StringBuilder GetJobRunDetails(JobDetailDto jobDetail)
        {
            var emailDetails = new StringBuilder();
            var backgroundColorRow = Resources.Colors.White;

            var result = new List<JobResult> { jobDetail.Result };
            RecursiveResults(jobDetail.SubSteps, ref result);

            // InProgress outranks Error, which outranks Warning. The run's own result counts with
            // the results of its sub-steps.
            JobResult jobResult = result.Any(a => a == JobResult.InProgress) ? JobResult.InProgress :
                                       result.Any(a => a == JobResult.Error) ? JobResult.Error :
                                       result.Any(a => a == JobResult.Warning) ? JobResult.Warning : JobResult.Ok;

            // The root row uses indent 0 and the white row background.
            emailDetails.AppendFormat(Resources.Templates.Job_Run_Detail, jobDetail.Name, jobResult, jobDetail.Progress, jobDetail.StartTime, jobDetail.EndTime, jobDetail.Description, 0, backgroundColorRow, GetReportBackgroundColor(jobResult), GetReportLetterColor(jobResult));
            
            var subSteps = jobDetail.SubSteps;

            // Rows are written for four levels below the root only, indented 20, 40, 60 and 80.
            // Deeper steps still affect the overall result above but get no row.
            foreach (var n in subSteps)
            {
                // Row shading alternates across all levels in output order. The root row stays
                // white, so the first sub-step row is gray.
                backgroundColorRow = GetReportBackgroundColorRow(backgroundColorRow);
                emailDetails.AppendFormat(Resources.Templates.Job_Run_Detail, n.Name, n.Result, n.Progress, n.StartTime, n.EndTime, n.Description, 20, backgroundColorRow, GetReportBackgroundColor(n.Result), GetReportLetterColor(n.Result));

                foreach (var p in n.SubSteps)
                {
                    backgroundColorRow = GetReportBackgroundColorRow(backgroundColorRow);
                    emailDetails.AppendFormat(Resources.Templates.Job_Run_Detail, p.Name, p.Result, p.Progress, p.StartTime, p.EndTime, p.Description, 40, backgroundColorRow, GetReportBackgroundColor(p.Result), GetReportLetterColor(p.Result));

                    foreach (var k in p.SubSteps)
                    {
                        backgroundColorRow = GetReportBackgroundColorRow(backgroundColorRow);
                        emailDetails.AppendFormat(Resources.Templates.Job_Run_Detail, k.Name, k.Result, k.Progress, k.StartTime, k.EndTime, k.Description, 60, backgroundColorRow, GetReportBackgroundColor(k.Result), GetReportLetterColor(k.Result));

                        foreach (var l in k.SubSteps)
                        {
                            backgroundColorRow = GetReportBackgroundColorRow(backgroundColorRow);
                            emailDetails.AppendFormat(Resources.Templates.Job_Run_Detail, l.Name, l.Result, l.Progress, l.StartTime, l.EndTime, l.Description, 80, backgroundColorRow, GetReportBackgroundColor(l.Result), GetReportLetterColor(l.Result));
                        }
                    }
                }
            }

            return emailDetails;
        }

        /// <summary>
        /// We use this method to collect the results of all sub steps recursively.
        /// </summary>
        private static void RecursiveResults(IEnumerable<JobDetailDto> subSteps, ref List<JobResult> result)
        {
            // Depth-first, with each parent added before its children. Recursion depth follows the
            // nesting of the deserialized job.
            foreach (JobDetailDto n in subSteps)
            {
                result.Add(n.Result);
                RecursiveResults(n.SubSteps, ref result);
            }
        }

        /// <summary>
        /// We use this method to create the html body of email report of resume of CRR (current recovery readiness).
        /// </summary>
        private static string GetCurrentRecoveryReadiness(SummaryDTO complianceVmsReport)
        {
            // Held as a double so the percentages keep fractions. With Success 3 and total 4, 100
            // * 3 / 4.0 gives 75. The total > 0 checks show 0 instead of dividing by zero.
            double total = complianceVmsReport.Total;

            return string.Format(Resources.Templates.Compliance_Report_Statistics, Resources.Titles.CurrentRecoveryReadiness, complianceVmsReport.Success, total > 0 ? 100 * complianceVmsReport.Success / total : 0, complianceVmsReport.Warning, total > 0 ? 100 * complianceVmsReport.Warning / total : 0, complianceVmsReport.Failed, total > 0 ? 100 * complianceVmsReport.Failed / total : 0, total);
        }

        /// <summary>
        ///  We use this method to create the html body of email report of sessions total.
        /// </summary>
        private static string GetSessionsTotal(SummaryDTO complianceTotalSessions)
        {
            double total = complianceTotalSessions.Total;

            return string.Format(Resources.Templates.Compliance_Report_Statistics, Resources.Titles.SessionsTotal, complianceTotalSessions.Success, total > 0 ? 100 * complianceTotalSessions.Success / total : 0, complianceTotalSessions.Warning, total > 0 ? 100 * complianceTotalSessions.Warning / total : 0, complianceTotalSessions.Failed, total > 0 ? 100 * complianceTotalSessions.Failed / total : 0, total);
        }

        /// <summary>
        ///  We use this method to create the html body for each job
        /// </summary>
        private static string GetJobs(List<JobVmComplianceDto> complianceVmsReport)
        {
            var result = new StringBuilder();

            // Distinct compares the anonymous type by value, so each job_id and job_name pair
            // appears once, sorted by name.
            var distinct = complianceVmsReport.Select(x => new { x.job_id, x.job_name }).Distinct().OrderBy(x => x.job_name);

            distinct.ToList().ForEach(jobData =>
            {
                result.AppendFormat(Resources.Templates.Compliance_Report_Job, jobData.job_name, GetVms(complianceVmsReport, jobData.job_id));
            });

            return result.ToString();
        }

        /// <summary>
        ///  We use this method to create the html body for each vm.
        /// </summary>
        private static string GetVms(List<JobVmComplianceDto> complianceVmsReport, int jobId)
        {
            var result = new StringBuilder();

            // The VMs of each job are listed by name.
            var vms = complianceVmsReport.FindAll(x => x.job_id == jobId).OrderBy(vm => vm.name).Select((j, i) => new { job = j });

            vms.ToList().ForEach(j =>
            {
                // An empty or null actual RPO or RTO is shown as a dash.
                result.AppendFormat(Resources.Templates.Compliance_Report_Vm, j.job.name, GetReportRowMessage(j.job.rpo_status), string.IsNullOrEmpty(j.job.rpo_actual) ? Resources.Titles.Dash : j.job.rpo_actual, GetReportRowMessage(j.job.rto_status), string.IsNullOrEmpty(j.job.rto_actual) ? Resources.Titles.Dash : j.job.rto_actual, GetReportBackgroundColor(j.job.rpo_status), GetReportLetterColor(j.job.rpo_status), GetReportBackgroundColor(j.job.rto_status), GetReportLetterColor(j.job.rto_status));
            });

            return result.ToString();
        }

        /// <summary>
        /// We use this method to create the html body of email report to the letter color.
        /// </summary>
        private static string GetReportLetterColor(JobResult jobResult)
        {
            switch (jobResult)
            {
                // Ok and Error share white letters on their green and red backgrounds.
                case JobResult.Ok:
                case JobResult.Error:
                    return Resources.Colors.White;

                case JobResult.Warning:
                    return Resources.Colors.GrayIntense;

                case JobResult.Skip:
                    return Resources.Colors.GrayDisabledLetter;

                // Every other value, InProgress among them, gets black letters.
                default:
                    return Resources.Colors.Black;
            }
        }

        /// <summary>
        /// We use this method to create the html body of email report to the color background
        /// </summary>
        private static string GetReportBackgroundColor(JobResult jobResult)
        {
            switch (jobResult)
            {
                case JobResult.Ok:
                    return Resources.Colors.Green;

                case JobResult.Error:
                    return Resources.Colors.Red;

                case JobResult.Skip:
                    return Resources.Colors.GrayDisabled;

                // Warning, InProgress and any other value get a yellow background.
                default:
                    return Resources.Colors.Yellow;
            }
        }

        /// <summary>
        /// We use this method to create the html body of email report to the background row.
        /// </summary>
        private static string GetReportBackgroundColorRow(string backgroundColor)
        {
            // Any value other than White switches back to White.
            return backgroundColor == Resources.Colors.White ? Resources.Colors.Gray : Resources.Colors.White;
        }

        /// <summary>
        /// We use this method to create the html body of email report to the message.
        /// </summary>
        private static string GetReportRowMessage(JobResult jobResult)
        {
            switch (jobResult)
            {
                case JobResult.Ok:
                    return Resources.Titles.Ok.ToLower();

                case JobResult.Error:
                    return Resources.Titles.Error.ToLower();

                case JobResult.Warning:
                    return Resources.Titles.Warning.ToLower();

                case JobResult.Skip:
                    return Resources.Titles.Skip.ToLower();

                // Results without a label, InProgress among them, show as empty text.
                default:
                    return string.Empty;
            }
        }
    }
}
