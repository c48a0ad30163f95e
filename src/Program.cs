/*
 * Runs a console daemon that sets up crash reporting and file logging, applies database
 * migrations, loads app tests and then hosts a self-hosted Web API on localhost port 8085. The job
 * scheduler is started inside the web host's lifetime, gets its maintenance and compliance tasks,
 * and then gets every enabled job that has a schedule in the database. The main thread then blocks
 * on the static ShutDown event. Once any code sets that event, the web host is disposed and Main
 * returns. Startup supplies the Web API pipeline that the host uses.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Web.Http;
using Microsoft.Owin.Hosting;
using Owin;
using rdrd.DAL;
using rdrd.Scheduler;
using zenmerio.rdr.domain.models;
using zenmerio.rdr.common;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Swashbuckle.Application;

namespace rdrd
{
    class Program
    {
        #region Fields

        //ManualResetEvent object to keep track of shutdown
        public static ManualResetEvent ShutDown = new ManualResetEvent(false);

        #endregion

        #region Methods

        static void Main(string[] args)
        {
            // The first command-line argument is the program path, so only its file name is used
            // as the thread name.
            Thread.CurrentThread.Name = Path.GetFileName(Environment.GetCommandLineArgs()[0]);

            //connect unhandled exception handler
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            String path = @"/usr/bp/logs.dir/rdr/";
            // Unix uses the fixed log directory. Other platforms use a logs folder under the
            // current working directory.
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                path = Path.Combine(Directory.GetCurrentDirectory(), "logs");             
            }
            String logFileName = "rdrd-{Date}.log"; //Serilog handles date rollover automatically
            logFileName = Path.Combine(path, logFileName);
            // Logging must be initialized before any Logger call below. Assigning Serilog's global
            // logger lets code that logs through Serilog.Log write to the same sink.
            Logger.Init(logFileName, true);
            Serilog.Log.Logger = Logger._logger;

            // without this db.job.include(x => x.schedule) will return 0 schedules
            Logger.Information("Seeding Database");
            SeedData();

            //load app tests
            Logger.Information("Loading AppTests");
            AppTestsData.LoadfromFile();

            Logger.Information("Starting ReliableDR daemon");

            string address = "http://localhost:8085";

            // The server listens only while this block runs. Leaving the block after the shutdown
            // signal disposes the host and stops it.
            using (WebApp.Start<Startup>(url: address)) {
                Logger.Information("REST API Listening on " + address);

                JobScheduler.StartScheduler();
                JobScheduler.AddMaintenanceTask();
                JobScheduler.AddComplianceReport();
                LoadSchedulerJobs();

                ShutDown.WaitOne(); //blocks until signal is recieved
                
                Logger.Information("Exiting rdrd daemon...");
            }
        }

        /// <summary>
        /// Adds enabled schedules to the scheduler
        /// </summary>
        private static void LoadSchedulerJobs()
        {
            using (var context = new RdrContext())
            {
                // All jobs are loaded with their schedules and filtered in memory. Jobs that have
                // no schedule or are not enabled are skipped.
                var jobs = context.jobs.Include(x => x.schedule).ToList();
                jobs.Where(w => w.schedule != null && w.is_enabled == true).ToList().ForEach(f =>
                 {
                     JobScheduler.AddJobSchedule(f.id, f.schedule);
                 });
            }
        }

        static void SeedData()
        {
            using (var context = new RdrContext())
            {
                // Pending EF Core migrations are applied here, before LoadSchedulerJobs reads the
                // jobs table.
                context.Database.Migrate();
                context.SaveChanges();
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Error("CurrentDomain_UnhandledException()");
            Logger.Error((Exception)e.ExceptionObject);

            //call elkcollect with exception details
            Invoke_ElkCollect_Exception((Exception)e.ExceptionObject);
        }

        static void Invoke_ElkCollect_Exception(Exception ex)
        {
            string subject_name = "rdr_exception";
            // An ExpandoObject serializes to a JSON object with exception and module properties,
            // and that JSON is handed to Helper.Run_Elkcollect.
            dynamic data = new ExpandoObject();
            data.exception = ex;
            data.module = "rdrd";
            var jsonString = JsonConvert.SerializeObject(data);
            string logdata = "rdrd_exception.elkcollect";
            Helper.Run_Elkcollect(logdata, jsonString, subject_name);
        }
        #endregion

    } // Program

    public class Startup
    {
        /// <summary>
        /// WebApp.Start&lt;Startup&gt; calls this method by convention to build the OWIN pipeline.
        /// </summary>
        public void Configuration(IAppBuilder appBuilder)
        {
            //create http config
            var config = new System.Web.Http.HttpConfiguration();
            config.Filters.Add(new Tools.CustomExceptionFilterAttribute());

            //set the global formatter settings to the JsonSettings class
            config.Formatters.JsonFormatter.SerializerSettings = Helper.GetJsonSerializerSettings;

            //enable route attributes
            config.MapHttpAttributeRoutes();

            //enable circular reference handling 
            config.Formatters.JsonFormatter.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            // With None, Json.NET neither writes nor reads $type metadata.
            config.Formatters.JsonFormatter.SerializerSettings.TypeNameHandling = TypeNameHandling.None;

            //enable swashbuckle for help
            config.EnableSwagger(c =>
            {
                c.SingleApiVersion("v1", "RDR Integrated API");
            }).EnableSwaggerUi(c => { c.DisableValidator(); });

            //make complilation of web routes put config in place
            appBuilder.UseWebApi(config);
        }

    }// Startup

} // rdrd
