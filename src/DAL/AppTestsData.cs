using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using zenmerio.rdr.domain.dtos;

namespace rdrd.DAL
{
    public static class AppTestsData
    {
        // holds apptests data, loaded from json files
        public static List<AppTestGroupDto> groups = new List<AppTestGroupDto>();

        public static void LoadfromFile()
        {
            // The folder sits under the app base directory; if it is missing, GetFiles throws
            // before any group is loaded.
            var files = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apptests/json"), "*.json");
            foreach (string file in files)
            {
                // deserialize json data from each file into a test group
                var data = JsonConvert.DeserializeObject<AppTestGroupDto>(File.ReadAllText(file));
                // Groups keep the file order, which is why the controller sorts by name.
                groups.Add(data);
            }
        }
    }
}
