/*
 * Turns an exception and its inner exceptions into one message, converts objects to and from JSON,
 * and maps a RunJobResult to the text the API answers. Both JSON methods use the one settings
 * object in Helper, so a change to those settings affects serializing and deserializing alike.
 */
using System;
using Newtonsoft.Json;

namespace zenmerio.rdr.common
{
    public static class Extensions
    {
        /// <summary>
        /// The messages of the exception and of its inner exceptions
        /// </summary>
        public static string GetFullMessage(this Exception ex)
        {
            // Recurses down the inner chain, so an exception "A" whose inner one is "B" gives "A
            // --> B".
            return ex.InnerException == null ? ex.Message : ex.Message + " --> " + ex.InnerException.GetFullMessage();
        }

        public static string ToJsonSerialized(this object value)
        {
            return JsonConvert.SerializeObject(value, Helper.GetJsonSerializerSettings);
        }

        public static T ToJsonDeserialized<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Helper.GetJsonSerializerSettings);
        }

        /// <summary>
        /// The text the API answers for a job result
        /// </summary>
        public static string GetStringValue(this RunJobResult value)
        {
            switch (value)
            {
                case RunJobResult.OK:
                    return "OK";
                case RunJobResult.Error_InProgress:
                    return "Job is already running";
                case RunJobResult.Cancelled:
                    return "Job cancelled";
                case RunJobResult.RdrNotLicensed:
                    return "RDR is not licensed to run this job or license expired";
                case RunJobResult.JobNotRunning:
                    return "Job is not running";
                // Failure has no case of its own, so it lands here along with any number outside
                // the named values.
                default:
                    return "Failure";
            }
        }
    }
}
