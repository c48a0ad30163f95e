// Stand-in for the job process rdrjob.exe <jobid> <operation>, which drives the hypervisors and is
// not part of this program. It serves the calls rdrd makes to a running job on
// http://localhost:(2000+jobid)/api/jobs/ and moves its progress while it is not paused.
using System;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using zenmerio.rdr.domain.dtos;

namespace rdrjob
{
    class Program
    {
        private const int Objects = 10;

        static void Main(string[] args)
        {
            int jobId = int.Parse(args[0]);
            var monitor = new JobMonitorDto { ObjectsLeft = Objects };
            string status = "Running";

            new Timer(_ =>
            {
                lock (monitor)
                {
                    if (status != "Running") return;
                    monitor.Progress = Math.Min(100, monitor.Progress + 1);
                    monitor.ObjectsCompleted = monitor.Progress * Objects / 100;
                    monitor.ObjectsLeft = Objects - monitor.ObjectsCompleted;
                    if (monitor.Progress == 100) Environment.Exit(0);
                }
            }, null, 500, 500);

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{2000 + jobId}/api/jobs/");
            listener.Start();
            while (true)
            {
                var context = listener.GetContext();
                var call = context.Request.Url.AbsolutePath.TrimEnd('/');
                call = call.Substring(call.LastIndexOf('/') + 1);
                object answer = null;
                lock (monitor)
                {
                    if (call == "status" && context.Request.HttpMethod == "GET") answer = status;
                    else if (call == "monitor" && context.Request.HttpMethod == "GET") answer = monitor;
                    else if (call == "pause" && context.Request.HttpMethod == "GET") answer = status = "Paused";
                    else if (call == "resume" && context.Request.HttpMethod == "GET") answer = status = "Running";
                    else if (call == "cancel" && context.Request.HttpMethod == "DELETE") answer = status = "Cancelled";
                }

                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = "application/json";
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                if (status == "Cancelled") Environment.Exit(0);
            }
        }
    }
}
