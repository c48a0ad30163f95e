using System.Collections.Generic;

namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// A group of app tests, loaded from a JSON file
    /// </summary>
    public class AppTestGroupDto
    {
        public string name { get; set; }

        public List<AppTestDto> app_tests { get; set; } = new List<AppTestDto>();
    }
}
