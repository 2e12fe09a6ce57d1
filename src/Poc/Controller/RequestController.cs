/*
 * Exposes POST actions that drive card-reader authentication and linkage calls through
 * LinkageService. authOperator runs a four-stage chain: read the ID card, call 9080, verify the
 * PIN with the 9080 key, then call 9081 with the verification result. Each stage feeds values to
 * the next, and any failure returns 400 tagged with the stage reached. callLinkage forwards a 5000
 * request and re-parses its JSON data. authEmergency and authPeople pass a trimmed reader name
 * plus caller-supplied xKey and tKey to the 5090 variants and always answer 200 with a status
 * flag.
 */
using LinkageDesktop.Controller;
using LinkageDesktop.Models;
using LinkageDesktop.ModelsAPI;
using LinkageDesktop.Utilities;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Web.Http;

using System.Windows.Forms;

namespace LinkageDesktop.Poc.Controller
{
    public class RequestController : ApiController
    {
        /// <summary>
        /// Each access creates a new LinkageService, so every call in authOperator runs on a
        /// separate instance.
        /// </summary>
        public LinkageService linkageService => new LinkageService();
        [HttpPost]
        public IHttpActionResult authOperator([FromBody] AuthOperatorParam param)
        {
            // Holds the label of the stage in progress. Both the per-stage failures and the catch
            // block report it, so a thrown exception still shows how far the chain got.
            string step = "";
            Send9080Model response9080 = new Send9080Model();
            // Pre-built so the status check after stage 4 can read it; only the 9081 call replaces
            // it.
            Send9081Model response9081 = new Send9081Model();

            try
            {
                // A null param and an empty reader name are both rejected here, before any card
                // access.
                if(string.IsNullOrEmpty(param?.nameReader))
                {
                    return BadRequest("Not Found Card Reader");
                }

                step = "1.Read ID Card.";
                var resultIDCard = linkageService.readIDCardOperator(param.nameReader.Trim());
                if(string.IsNullOrEmpty(resultIDCard.pid))
                {
                    return BadRequest("Can't Read ID Card.");
                }

                step = "2.Call 9080";
                // pid and card_sn from the card identify the operator. The returned xKey32 is
                // reused by stages 3 and 4 and handed back to the caller on success.
                response9080 = linkageService.send_9080(resultIDCard.pid, resultIDCard.card_sn);
                if(!response9080.status)
                {
                    var value = JsonExtension.JsonEncode(new { message = response9080.message, status = response9080.ReturnStatus5, description = response9080.description, step = step });
                    return BadRequest(value);
                }

                step = "3.Verify Pin Code";
                // Verification needs the card's aIDBin and its length alongside xKey32. Its
                // envelopGMXs output is what 9081 consumes.
                var responseVerifyPinCode = linkageService.verifyPinCode(resultIDCard.aIDBin, resultIDCard.aIDBinLength, response9080.xKey32);
                if (!responseVerifyPinCode.status)
                {
                    var value = JsonExtension.JsonEncode(new { message = "!Authorize Operator not success.", response = responseVerifyPinCode.message, status = responseVerifyPinCode.statusCode, step = step });
                    return BadRequest(value);
                }


                // A failed verification has already returned above, so stage 4 runs whenever
                // execution reaches here.
                if (responseVerifyPinCode.status)
                {
                    step = "4.Call 9081";
                    response9081 = linkageService.send_9081(resultIDCard.pid, resultIDCard.card_sn, response9080.xKey32, responseVerifyPinCode.envelopGMXs);

                }

                if (response9081.status)
                {
                    // The success payload combines keys from both calls: xKey from 9080, and host
                    // and tKey from 9081.
                    return Ok(new
                    {
                        status = response9081.status,
                        message = "Authorize Operator success.",
                        data = new AuthOperatorModel
                        {
                            IsAuthenticated = true,
                            host = response9081.host,
                            xKey = response9080.xKey32,
                            tKey = response9081.tKey
                        }
                    });
                }

                var value1 = JsonExtension.JsonEncode(new { message = response9081.message, response = response9081.description, status = response9081.ReturnStatus5, step = step });

                return BadRequest(value1);
            }
            catch (Exception ex)
            {
                // Prefers the inner exception when there is one. ToString puts its type, message
                // and stack trace into the response alongside the stage label.
                var value = JsonExtension.JsonEncode(new { message = "!Authorize Operator not success.", response = (ex.InnerException ?? ex).ToString(), step = step });
                return BadRequest(value);
            }
        }
        [HttpPost]
        [Route("CallLinkage")]
        public IHttpActionResult callLinkage([FromBody] Send5000Param param)
        {
            if (param == null)
            {
                return BadRequest();
            }
            var result = linkageService.send_5000(param);

            if(result.status)
            {
                // result.data is a JSON string; deserializing it to object lets the response embed
                // it as nested JSON rather than an escaped string.
                object resultD = JsonConvert.DeserializeObject<object>(result.data);
                return Ok(new { status = result.status, message = result.message, data = resultD });
            }

            // A failed 5000 call yields a bare 400 with no message.
            return BadRequest();

        }
        [HttpPost]
        public IHttpActionResult authEmergency([FromBody]EmergencyModel param)
        {
            // Only null is rejected, so an empty reader name still reaches send_5090. Failures
            // here answer 200 with status false rather than 400.
            if(param?.nameReader == null)
            {
                return Ok(new
                {
                    status = false,
                    message = "Authorize Emergency not success. param is required",
                    authData = new { }
                });
            }

            var result = linkageService.send_5090(param.nameReader.Trim(), param.xKey, param.tKey);

            return Ok(new
            {
                status = result.status,
                message = result.message,
                authData = new { }
            });
        }

        [HttpPost]
        public IHttpActionResult authPeople([FromBody] EmergencyModel param)
        {
            if (param?.nameReader == null)
            {
                return Ok(new { status = false, message = "Authorize People not success. param is required", authData = new { } });
            }
            // Same contract as authEmergency but through the PIN-code variant of 5090; authData is
            // always an empty object.
            var result = linkageService.send_5090_pincode(param.nameReader.Trim(), param.xKey, param.tKey);
            return Ok(new
            {
                status = result.status,
                message = result.message,
                authData = new { }
            });
        }



    }
}
