using Newtonsoft.Json;
using rdrd.DAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using zenmerio.rdr.domain.dtos;

namespace rdrd.Controllers
{
    /// <summary>
    /// Every action reads the static AppTestsData.groups, so nothing here may change those shared
    /// objects in place.
    /// </summary>
    public class AppTestController : ApiController
    {
        /// <summary>return a sorted list of all test groups, call GET on each to get the list of tests</summary>
        [HttpGet]
        [Route("api/apptests/")]
        public IEnumerable<AppTestGroupDto> Get()
        {
            return AppTestsData.groups.OrderBy(x => x.name);
        }

        /// <summary>return AppTestGroupDto objects, with app test objects optimized for the requested OS</summary>
        [Route("api/apptests/os/{guestOs}")]
        [HttpGet]
        public IEnumerable<AppTestGroupDto> Get([FromUri] string guestOs)
        {
            // Sorting by name happens before the copy, so the returned groups keep that order.
            var sortedResult = AppTestsData.groups.OrderBy(x => x.name);

            // Perform a deep copy.
            var result = JsonConvert.DeserializeObject<List<AppTestGroupDto>>(JsonConvert.SerializeObject(sortedResult));

            foreach (var item in result)
            {
                // The match ignores case, and tests marked "all" are kept for any requested OS.
                var appTests = item.app_tests.Where(y => y.guest_os_type.ToLower() == guestOs.ToLower() || y.guest_os_type.ToLower() == "all").ToList();
                item.app_tests = appTests;
            }

            // Remove groups with no tests for this os type.
            result = result.Where(x => x.app_tests.Count > 0).ToList();
            return result;
        }

        /// <summary>info about 1 app test, use the id of an object returned by GET /api/apptests/</summary>
        [Route("api/apptests/{id}")]
        [HttpGet]
        public HttpResponseMessage Get(Guid id)
        {
            // The id is matched across every group, so the OK response body is a collection, not a
            // single test.
            var result = AppTestsData.groups.SelectMany(t => t.app_tests).Where(x => x.id == id);
            if (result.Count() == 0)
                return Request.CreateResponse(HttpStatusCode.NotFound, $"Cant find test ({id}), it doesnt exist.");

            return this.Request.CreateResponse(HttpStatusCode.OK, result);
        }
    }
}
