/*
 * One run of an operation on a job, tied to the job by job_id; start_time always holds a value,
 * while end_time may be null.
 */
using System;
using zenmerio.rdr.common;

namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// One run of a job operation and its result
    /// </summary>
    public class job_session
    {
        #region Properties

        public int id { get; set; }

        public string debug_trace { get; set; }

        public string detail { get; set; }

        public DateTime? end_time { get; set; }

        public int job_id { get; set; }

        /// <summary>
        /// test and Test are one value, so either name reads back as the same operation.
        /// </summary>
        public JobOperationType operation { get; set; }

        public JobResult result { get; set; }

        public ServerType server_type { get; set; }

        public DateTime start_time { get; set; }

        #endregion
    }
}
