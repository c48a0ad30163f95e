using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace zenmerio.rdr.common
{
    public static class Helper
    {
        /// <summary>
        /// The JSON settings shared by the API and the serialization extensions
        /// </summary>
        public static JsonSerializerSettings GetJsonSerializerSettings { get; } = new JsonSerializerSettings();

        /// <summary>
        /// Writes the JSON to the file logdata in the log folder and hands it to the elkcollect
        /// program under the subject; a failure is logged, never thrown
        /// </summary>
        public static void Run_Elkcollect(string logdata, string json, string subject)
        {
            try
            {
                var file = Path.Combine(Logger.LogFolder, logdata);
                File.WriteAllText(file, json);
                Process.Start(new ProcessStartInfo("elkcollect", $"{subject} \"{file}\"") { UseShellExecute = false });
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
