/*
 * Wraps one Quartz scheduler held in a static property, so StartScheduler must run before any
 * other method. Each rdr job gets a Quartz job keyed "job_<id>" that runs ScheduledJob with the
 * job id in its data, and AddJobSchedule replaces it on every call. A schedule row becomes either
 * a cron trigger at a fixed time on the chosen days, or a daily interval trigger between a start
 * and end time. Two fixed daily tasks, maintenance and a report, get their own keys.
 * GetNextRunTime lists each trigger's next fire time by trigger name.
 */
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using System.Linq;
using zenmerio.rdr.common;
using System.Collections.Generic;
using System;
using zenmerio.rdr.domain.models;
using IntervalUnit = zenmerio.rdr.domain.models.IntervalUnit;

namespace rdrd.Scheduler
{
    public static class JobScheduler
    {
        private static IScheduler QuartzScheduler { get; set; }

        public static void StartScheduler()
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();
            QuartzScheduler = schedFact.GetScheduler().GetAwaiter().GetResult();
            QuartzScheduler.Start().GetAwaiter().GetResult();
        }

        public static void StopScheduler()
        {
            // Passing false means shutdown does not wait for running jobs to finish.
            QuartzScheduler.Shutdown(false).GetAwaiter().GetResult();
        }

        public static void AddJobSchedule(int jobId, schedule schedule)
        {
            // Quartz rejects a job key that already exists, so any earlier job is deleted first,
            // which also removes its triggers.
            if (QuartzScheduler.CheckExists(new JobKey("job_" + jobId)).GetAwaiter().GetResult())
                RemoveSchedule(jobId);

            // An empty day list, or one with no known day name, leaves the job unscheduled after
            // any earlier schedule has already been removed above.
            if (string.IsNullOrEmpty(schedule.days_of_week) || !GetDaysOfWeek(schedule.days_of_week).Any())
            {
                Logger.Warning($"Ignoring schedule for jobid={jobId} because it contains an empty list of days of week");
                return;
            }

            IJobDetail job = JobBuilder.Create<ScheduledJob>()
                .WithIdentity("job_" + jobId)
                .UsingJobData("jobid", jobId)
                .Build();

            // The trigger name is the bare id, so GetNextRunTime reports job 7 under "7", not
            // "job_7". A start time in the past is clamped to now.
            TriggerBuilder trigger = TriggerBuilder.Create()
                .WithIdentity(jobId + "")
                .UsingJobData("jobid", jobId)
                .StartAt(schedule.start_time > DateTime.Now ? schedule.start_time : DateTime.Now);

            if (!schedule.is_interval)
            {
                // Only the hour and minute of start_time are used. A start time of 08:15 with
                // "Monday,Friday" fires at 08:15 every Monday and Friday.
                trigger.WithSchedule(CronScheduleBuilder
                    .AtHourAndMinuteOnGivenDaysOfWeek(schedule.start_time.TimeOfDay.Hours, schedule.start_time.TimeOfDay.Minutes, GetDaysOfWeek(schedule.days_of_week).ToArray())
                    .WithMisfireHandlingInstructionIgnoreMisfires());
            }
            else
            {
                trigger.WithDailyTimeIntervalSchedule(x => x
                    .WithMisfireHandlingInstructionIgnoreMisfires()
                    .OnDaysOfTheWeek(GetDaysOfWeek(schedule.days_of_week).ToArray())
                    .StartingDailyAt(new TimeOfDay(schedule.start_time.Hour, schedule.start_time.Minute))
                    .EndingDailyAt(new TimeOfDay(schedule.end_time.Hour, schedule.end_time.Minute))
                    .WithIntervalInMinutes(schedule.interval_unit == IntervalUnit.Minutes
                            ? schedule.interval_value
                            : schedule.interval_value * 60));
            }

            ITrigger t = trigger.Build();

            try
            {
                // Scheduling errors are only logged. Because any earlier job was already removed,
                // the job stays unscheduled.
                QuartzScheduler.ScheduleJob(job, t).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Warning($"Error scheduling job {jobId} : {ex.GetFullMessage()}");
            }
        }

        public static void RemoveSchedule(int jobid)
        {
            QuartzScheduler.DeleteJob(new JobKey("job_" + jobid)).GetAwaiter().GetResult();
        }

        public static Dictionary<string, string> GetNextRunTime()
        {
            IReadOnlyCollection<TriggerKey> allTriggerKeys = QuartzScheduler.GetTriggerKeys(GroupMatcher<TriggerKey>.AnyGroup()).GetAwaiter().GetResult();
            // The UTC next fire time is converted to local time and formatted as text in the
            // current culture.
            return allTriggerKeys.Select<TriggerKey, ITrigger>(triggerKey => QuartzScheduler.GetTrigger(triggerKey).GetAwaiter().GetResult())
                .ToDictionary(trigger => trigger.Key.Name, trigger => TimeZone.CurrentTimeZone.ToLocalTime(trigger.GetNextFireTimeUtc().Value.DateTime).ToString());
        }

        /// <summary>
        /// Tokens match only exact, case-sensitive day names with no trimming, so "Monday, Tuesday"
        /// loses " Tuesday". "*" adds all seven days, unknown tokens are ignored, and duplicates
        /// are kept.
        /// </summary>
        private static List<DayOfWeek> GetDaysOfWeek(string days)
        {
            List<DayOfWeek> daysOfWeek = new List<DayOfWeek>();

            days.Split(',').ToList().ForEach(x =>
            {
                switch (x)
                {
                    case "*":
                        daysOfWeek.Add(DayOfWeek.Sunday);
                        daysOfWeek.Add(DayOfWeek.Monday);
                        daysOfWeek.Add(DayOfWeek.Tuesday);
                        daysOfWeek.Add(DayOfWeek.Wednesday);
                        daysOfWeek.Add(DayOfWeek.Thursday);
                        daysOfWeek.Add(DayOfWeek.Friday);
                        daysOfWeek.Add(DayOfWeek.Saturday);
                        break;

                    case "Sunday":
                        daysOfWeek.Add(DayOfWeek.Sunday);
                        break;

                    case "Monday":
                        daysOfWeek.Add(DayOfWeek.Monday);
                        break;

                    case "Tuesday":
                        daysOfWeek.Add(DayOfWeek.Tuesday);
                        break;

                    case "Wednesday":
                        daysOfWeek.Add(DayOfWeek.Wednesday);
                        break;

                    case "Thursday":
                        daysOfWeek.Add(DayOfWeek.Thursday);
                        break;

                    case "Friday":
                        daysOfWeek.Add(DayOfWeek.Friday);
                        break;

                    case "Saturday":
                        daysOfWeek.Add(DayOfWeek.Saturday);
                        break;

                    default: break;
                }
            });

            return daysOfWeek;
        }

        public static void AddMaintenanceTask()
        {
            // daily at 23:30
            if (QuartzScheduler.CheckExists(new JobKey("MaintenanceRdr")).GetAwaiter().GetResult())
                QuartzScheduler.DeleteJob(new JobKey("MaintenanceRdr")).GetAwaiter().GetResult();

            IJobDetail job = JobBuilder.Create<ScheduledMaintenance>()
                .WithIdentity("MaintenanceRdr")
                .Build();

            TriggerBuilder trigger = TriggerBuilder.Create()
                .WithIdentity("MaintenanceRdr")
                .StartAt(DateTime.Now);

            trigger.WithSchedule(CronScheduleBuilder
                .AtHourAndMinuteOnGivenDaysOfWeek(23, 30, GetDaysOfWeek("*").ToArray())
                .WithMisfireHandlingInstructionIgnoreMisfires());

            ITrigger t = trigger.Build();

            // Unlike AddJobSchedule, errors here propagate to the caller.
            QuartzScheduler.ScheduleJob(job, t).GetAwaiter().GetResult();
        }

        public static void AddComplianceReport()
        {
            // daily at 0:00
            if (QuartzScheduler.CheckExists(new JobKey("ReportRdr")).GetAwaiter().GetResult())
                QuartzScheduler.DeleteJob(new JobKey("ReportRdr")).GetAwaiter().GetResult();

            IJobDetail job = JobBuilder.Create<ScheduledReport>()
                .WithIdentity("ReportRdr")
                .Build();

            TriggerBuilder trigger = TriggerBuilder.Create()
                .WithIdentity("ReportRdr")
                .StartAt(DateTime.Now);

            trigger.WithSchedule(CronScheduleBuilder
                .AtHourAndMinuteOnGivenDaysOfWeek(0, 0, GetDaysOfWeek("*").ToArray())
                .WithMisfireHandlingInstructionIgnoreMisfires());

            ITrigger t = trigger.Build();

            // As with maintenance, a scheduling error here is not caught.
            QuartzScheduler.ScheduleJob(job, t).GetAwaiter().GetResult();
        }
    }
}
