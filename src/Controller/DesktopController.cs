/*
 * Reports the desktop service's state over HTTP GET: the list of card readers, the file version of
 * the running assembly, and whether the AMI server answers a ping. Each action wraps its result in
 * an anonymous object with status, message and sometimes data, and returns it through Ok. Only the
 * ping check has a failure path.
 */
using LinkageDesktop.Models;
using System.Configuration;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Web.Http;

namespace LinkageDesktop.Controller
{
    public class DesktopController : ApiController
    {
        /// <summary>
        /// Expression-bodied property, so every access constructs a fresh LinkageService and no
        /// instance is kept between calls.
        /// </summary>
        public LinkageService linkageService => new LinkageService();
        #region connect
        [HttpGet]
        public IHttpActionResult connect()
        {
            var listReaders = linkageService.listsReaders();
            var response = new
            {
                status = true,
                message = "Linkage Desktop เชื่อมต่อสำเร็จ",
                data = listReaders
            };
            return Ok(response);
        }
        [HttpGet]
        public IHttpActionResult getVersion()
        {
            
            string fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            var response = new
            {
                status = true,
                message = "Get current version",
                data =fileVersion
            };
            return Ok(response);
        }

        #endregion


        [HttpGet]
        public IHttpActionResult connectAMI()
        {
            Ping pingSender = new Ping();

             // The host comes from the AMIServer app setting. Any reply status other than Success,
             // such as a timeout, falls through to the 400 response.
             var response = pingSender.Send(ConfigurationManager.AppSettings["AMIServer"]);
            pingSender.Dispose();
            if(response.Status == IPStatus.Success)
            {
                var response1 = new
                {
                    status = true,
                    message = "Connect AMI server success"
                };
                return Ok(response1);
            }

            return BadRequest("Can't connect AMI server success");
        }
    }
}
