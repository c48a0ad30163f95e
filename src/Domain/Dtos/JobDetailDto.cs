using System;
using System.Collections.Generic;
using zenmerio.rdr.domain.models;

namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// A run of a job and its steps, as the job process records it
    /// </summary>
    public class JobDetailDto
    {
        public string Name { get; set; }

        public JobResult Result { get; set; }

        public int Progress { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string Description { get; set; }

        public List<JobDetailDto> SubSteps { get; set; } = new List<JobDetailDto>();
    }
}
