using System;
using zenmerio.rdr.domain.models;

namespace rdrjob.Management
{
    /// <summary>
    /// A step the job process records; its JSON is read back as a JobDetailDto
    /// </summary>
    public class JobStep
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public JobResult Result { get; set; }

        public string Description { get; set; }
    }
}
