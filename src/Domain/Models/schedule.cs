using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// When a job runs; its id is the id of its job
    /// </summary>
    public class schedule
    {
        #region Properties

        public int id { get; set; }

        public string days_of_week { get; set; }

        public DateTime end_time { get; set; }

        public IntervalUnit interval_unit { get; set; }

        public short interval_value { get; set; }

        public bool is_interval { get; set; }

        public DateTime start_time { get; set; }

        [ForeignKey("id")]
        public job job { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// One line saying when the schedule runs
        /// </summary>
        public string Summary()
        {
            if (!is_interval)
                return $"Every {days_of_week} at {start_time:HH:mm}";

            return $"Every {days_of_week} every {interval_value} {interval_unit} from {start_time:HH:mm} to {end_time:HH:mm}";
        }

        #endregion
    }
}
