using System;

namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// An app test that can run on a recovered VM
    /// </summary>
    public class AppTestDto
    {
        public Guid id { get; set; }

        public string name { get; set; }

        public string guest_os_type { get; set; }

        public string command { get; set; }
    }
}
