/*
 * Serves card-reader operations over Web API: GET lists readers found by Card, and POST reads an
 * ID card from a named reader via LinkageService, returning it or a 400 carrying it as JSON.
 */
using System;
using System.Web.Http;
using LinkageDesktop.Models;
using ThaiSmardCard;
using System.Windows.Forms;
using DOALinkageCenter;
using System.Web;
using Newtonsoft.Json;
using LinkageDesktop.ModelsAPI;

namespace LinkageDesktop.Controller {
    public class IDCardController : ApiController {
        private Card card {set;get;}

        /// <summary>
        /// Each access creates a new LinkageService.
        /// </summary>
        public LinkageService linkageService {
            get { return new LinkageService(); }
        }



        [HttpGet]
        public IHttpActionResult listReader() {
            card = new Card();
            ListReadersModel list = new ListReadersModel();
            // If GetReaders returns null, the list keeps its defaults.
            if(card.GetReaders() != null) {
                list.RaederName = card.GetReaders();
                list.Count = list.RaederName.Length;
            }
            return Ok(list);
        }

        [HttpPost]
        public IHttpActionResult Read([FromBody] AuthOperatorParam param) {
            CardInfoViewModel data = new CardInfoViewModel();

            // A missing body or blank reader name fails before any read.
            if (string.IsNullOrEmpty(param?.nameReader)) {
                return BadRequest("Not Found Card Reader");
            }
            data = linkageService.readIDCard(param.nameReader.Trim());

            if (data.status) {
                return Ok(data);
            }
            string message = Utilities.JsonExtension.JsonEncode(data);

            return BadRequest(message);
        }
    }
}
