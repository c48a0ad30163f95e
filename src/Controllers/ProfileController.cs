using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Microsoft.EntityFrameworkCore;
using rdrd.DAL;
using zenmerio.rdr.domain.models;

namespace rdrd.Controllers
{

    /// <summary>
    /// operations for profiles
    /// </summary>
    public class ProfileController : ApiController, IDisposable
    {
        /// <summary>
        /// Web API makes a controller per request, so each request gets its own context and its own
        /// change tracking.
        /// </summary>
        private readonly RdrContext _context = new RdrContext();

        /// <summary>
        /// Get profile by id
        /// </summary>
        /// <param name="id">profile ID</param>
        /// <returns>found profile or NOT FOUND</returns>
        [Route("api/profile/{id}")]
        [HttpGet]
        public profile Get(int id)
        {
            var profile = _context.profiles.FirstOrDefault(x => x.id == id);
            if (profile == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return profile;
        }

        /// <summary>
        /// Get all profiles
        /// </summary>
        /// <returns>List of profiles</returns>
        [Route("api/profile")]
        [HttpGet]
        public IEnumerable<profile> GetAll()
        {
            // The query runs only when the response is serialized, while this context is still
            // open.
            return _context.profiles;
        }

        /// <summary>
        /// Update a single profile
        /// </summary>
        /// <param name="serviceProfile">updated profile</param>
        /// <returns>ok or failure</returns>
        [Route("api/profile")]
        [HttpPut]
        public HttpResponseMessage Update(profile serviceProfile)
        {
            if (!ModelState.IsValid)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }
            // Loaded without tracking so the context holds no entity with this key; otherwise
            // attaching serviceProfile below would clash with a tracked instance of the same id.
            var profile = _context.profiles.AsNoTracking().FirstOrDefault(x => x.id.Equals(serviceProfile.id));
            if (profile == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            serviceProfile.IsValid();
            // Update attaches the incoming object and marks every column modified, so fields the
            // client leaves out are written with their default values.
            _context.Entry(profile).Context.Update(serviceProfile);
            _context.SaveChanges();
            return Request.CreateResponse(HttpStatusCode.OK, "profile updated");
        }

        /// <summary>
        /// create a profile, will fail if a profile with the same name exists
        /// </summary>
        /// <param name="serviceProfile">new profile</param>
        /// <returns>created profile or failure</returns>
        [Route("api/profile")]
        [HttpPost]
        public HttpResponseMessage PostMember(profile serviceProfile)
        {
            if (!ModelState.IsValid)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }

            // Here none counts as missing, so a profile must name a server type before it is
            // saved.
            if (serviceProfile.server_type == zenmerio.rdr.common.ServerType.none)
            {
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, $"server_type is required, it must be vmware or hyperv");
            }

            //verify this is not a duplicate of an existing profile
            var profile = _context.profiles.FirstOrDefault(f => f.name == serviceProfile.name);

            if (profile != null)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, $"Name must be unique, '{serviceProfile.name}' already exists.");
            }

            // verify the profile is valid before adding it to the db
            serviceProfile.IsValid();
            _context.profiles.Add(serviceProfile);

            //Save the new profile to the DB
            _context.SaveChanges();

            // After SaveChanges, serviceProfile carries the id the database assigned, and that is
            // what the client gets back.
            return Request.CreateResponse(HttpStatusCode.Created, serviceProfile);
        }

        /// <summary>
        /// delete a profile, errors if the profile is used by an existing job
        /// </summary>
        /// <param name="profileId">profile id</param>
        /// <returns>ok or failure</returns>
        [HttpDelete]
        [Route("api/profile/{profileId}")]
        public HttpResponseMessage Delete(int profileId)
        {
            var profile = _context.profiles.FirstOrDefault(x => x.id.Equals(profileId));
            if (profile == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // verify the profile is not in any jobs
            var job = _context.jobs.Include(x=>x.profile).FirstOrDefault(x => x.profile_id == profileId);
                // A single job that refers to this profile is enough to refuse the delete.
                if (job != null)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, "Profile is in use by existing jobs");
            }

            // Removal happens only after the job check, so a profile is never removed while a job
            // points to it.
            _context.profiles.Remove(profile);

            //Save the profile removal to the DB
            _context.SaveChanges();

            return Request.CreateResponse(HttpStatusCode.OK, "profile deleted");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _context != null)
                _context.Dispose();
            base.Dispose(disposing);
        }
    }
}
