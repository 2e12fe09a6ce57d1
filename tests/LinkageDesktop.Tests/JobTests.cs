/*
 * Runs the API jobs through Program.CreateConfiguration inside an in-memory HttpServer, so routes,
 * the CORS handler and controllers run with no listener. The static constructor writes a temporary
 * data folder once, with two reader files and one linkage record, and sets STUB_DATA before any
 * client exists; StubData reads that variable at every call. Authorize runs authOperator and
 * returns the host, xKey and tKey that later tests pass on. Issued T keys sit in AMI's static set,
 * so they stay valid across requests and tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using LinkageDesktop.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LinkageDesktop.Tests
{
    // Each job through the program's own configuration, with the stand-ins reading this class's data folder.
    public class JobTests
    {
        const string Reader = "Reader A";
        const string EmptyReader = "Reader B";
        const string Pid = "3100600123457";
        static readonly string data = Path.Combine(Path.GetTempPath(), "linkage-desktop-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own configuration and
        /// server; the base address only lets relative URLs resolve.
        /// </summary>
        readonly HttpClient client = new HttpClient(new HttpServer(Program.CreateConfiguration())) { BaseAddress = new Uri("http://localhost/") };

        static JobTests()
        {
            Directory.CreateDirectory(Path.Combine(data, "readers"));
            Directory.CreateDirectory(Path.Combine(data, "linkage", "027"));
            // Per the Read test, key 4 holds the card number, 17 and 117 the Thai and English
            // names, 217 the birth date and 367 the expiry; serial feeds GetRMAC's hash.
            File.WriteAllText(Path.Combine(data, "readers", Reader), "4=" + Pid + "\n17=นาง#สมหญิง##รักดี\n117=Mrs.#Somying##Rakdee\n217=25300115\n367=99999999\n377=..photo\nserial=CS77\n");
            // With no key=value line, OpenReader answers 2002, meaning no card, for this reader.
            File.WriteAllText(Path.Combine(data, "readers", EmptyReader), "");
            // AMI.Linkage reads the service code from request characters 43 to 45 and the pid from
            // 46 on, so serviceCode3 027 finds this file.
            File.WriteAllText(Path.Combine(data, "linkage", "027", Pid + ".json"), "{\"name\":\"Somying\"}");
            Environment.SetEnvironmentVariable("STUB_DATA", data);
        }

        Task<HttpResponseMessage> Send(string url, object body = null)
        {
            return body == null ? client.GetAsync(url) : client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
        }

        async Task<JObject> Json(string url, object body = null)
        {
            HttpResponseMessage response = await Send(url, body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        async Task<JObject> Authorize()
        {
            JObject answer = await Json("api/Request/authOperator", new { nameReader = Reader });
            Assert.True((bool)answer["data"]["IsAuthenticated"]);
            return (JObject)answer["data"];
        }

        [Fact]
        public async Task ConnectListsTheReadersWithTheCorsHeaderForAnAllowedOriginOnly()
        {
            Func<string, Task<HttpResponseMessage>> connectFrom = origin => client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "api/Desktop/connect") { Headers = { { "Origin", origin } } });
            // A disallowed origin still gets an answer, only without the CORS header.
            Assert.False((await connectFrom("http://elsewhere.example")).Headers.Contains("Access-Control-Allow-Origin"));

            HttpResponseMessage response = await connectFrom("http://localhost");
            Assert.Equal(new[] { "http://localhost" }, response.Headers.GetValues("Access-Control-Allow-Origin"));
            JObject answer = JObject.Parse(await response.Content.ReadAsStringAsync());
            // Readers sorts file names, so Reader A precedes Reader B, which is listed although it
            // holds no card.
            Assert.Equal(new[] { Reader, EmptyReader }, answer["data"].ToObject<string[]>());
        }

        [Fact]
        public async Task GetVersionAnswersTheFileVersion()
        {
            string version = FileVersionInfo.GetVersionInfo(typeof(LinkageService).Assembly.Location).FileVersion;
            Assert.Equal(version, (string)(await Json("api/Desktop/getVersion"))["data"]);
        }

        [Fact]
        public async Task ConnectAMIPingsTheConfiguredServer()
        {
            Assert.True((bool)(await Json("api/Desktop/connectAMI"))["status"]);
        }

        [Fact]
        public async Task ListReaderGivesNamesAndCount()
        {
            JObject answer = await Json("api/IDCard/listReader");
            Assert.Equal(new[] { Reader, EmptyReader }, answer["RaederName"].ToObject<string[]>());
            Assert.Equal(2, (int)answer["Count"]);
        }

        [Fact]
        public async Task ReadGivesTheCardAndRefusesAnEmptyReader()
        {
            JObject card = await Json("api/IDCard/Read", new { nameReader = Reader });
            Assert.Equal(Pid, (string)card["CardNumber"]);
            // Each '#' comes back as a space, the double one as two; Trim is needed because
            // SCAPI.ReadData pads the value to the length asked for.
            Assert.Equal("นาง สมหญิง  รักดี", ((string)card["FullName_TH"]).Trim());
            Assert.Equal("Mrs. Somying  Rakdee", ((string)card["FullName_EN"]).Trim());
            // ConvertDateEN on 25300115 gives 2530 − 543 = 1987, then reorders the parts to
            // 15/01/1987.
            Assert.Equal("15/01/1987", (string)card["BirthDay"]);
            // Even ConvertDateEN would hand 99999999 back unchanged, because month 99 fails the
            // exact parse.
            Assert.Equal("99999999", (string)card["Expire"]);

            HttpResponseMessage empty = await Send("api/IDCard/Read", new { nameReader = EmptyReader });
            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
            // The quotes arrive escaped because the body holds JSON inside a string; 2002 is
            // SCAPI's no-card code.
            Assert.Contains("\\\"statusCode\\\":2002", await empty.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AuthOperatorGivesKeysAndRefusesAnEmptyReaderName()
        {
            // NewKey gives a GUID in N format, which is 32 upper-case hex digits.
            Assert.Equal(32, ((string)(await Authorize())["tKey"]).Length);

            HttpResponseMessage response = await Send("api/Request/authOperator", new { nameReader = "" });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("Not Found Card Reader", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task CallLinkageGivesTheRecordOnlyForAGivenTKeyAndAReachedServer()
        {
            JObject auth = await Authorize();
            // These fields build the 5000 request; 00000 is the status AMI puts ahead of the
            // record, and the record arrives as an object under data.
            JObject answer = await Json("CallLinkage", new { host = (string)auth["host"], tKey = (string)auth["tKey"], officeCode5 = "01061", versionCode2 = "01", serviceCode3 = "027", idCardNoPeople = Pid });
            Assert.Equal("00000", (string)answer["message"]);
            Assert.Equal("Somying", (string)answer["data"]["name"]);

            // Thirty-two A's pass the length check, but 9081 never issued them, so KnownTKey fails
            // and Linkage answers 90001, still with HTTP 200.
            JObject refused = await Json("CallLinkage", new { host = (string)auth["host"], tKey = new string('A', 32), officeCode5 = "01061", versionCode2 = "01", serviceCode3 = "027", idCardNoPeople = Pid });
            Assert.Equal("90001", (string)refused["message"]);

            // Any host other than localhost or empty makes AMI_REQUEST return NoServer before any
            // command runs, and the endpoint answers 400.
            HttpResponseMessage unreached = await Send("CallLinkage", new { host = "elsewhere", tKey = (string)auth["tKey"], officeCode5 = "01061", versionCode2 = "01", serviceCode3 = "027", idCardNoPeople = Pid });
            Assert.Equal(HttpStatusCode.BadRequest, unreached.StatusCode);
        }

        [Fact]
        public async Task AuthEmergencyAnswersWhatThe5090RequestDid()
        {
            JObject auth = await Authorize();
            JObject answer = await Json("api/Request/authEmergency", new { nameReader = Reader, xKey = (string)auth["xKey"], tKey = (string)auth["tKey"] });
            Assert.True((bool)answer["status"]);
            Assert.Equal("5090 Authorize Success", (string)answer["message"]);

            // A reader with no card, or a T key that 9081 never gave, each turns status false.
            Assert.False((bool)(await Json("api/Request/authEmergency", new { nameReader = EmptyReader, xKey = (string)auth["xKey"], tKey = (string)auth["tKey"] }))["status"]);
            Assert.False((bool)(await Json("api/Request/authEmergency", new { nameReader = Reader, xKey = (string)auth["xKey"], tKey = new string('A', 32) }))["status"]);

            // An empty body carries no parameter object; only the endpoint's own refusal is
            // checked here, not the HTTP status.
            HttpResponseMessage missing = await client.PostAsync("api/Request/authEmergency", new StringContent("", Encoding.UTF8, "application/json"));
            JObject refused = JObject.Parse(await missing.Content.ReadAsStringAsync());
            Assert.False((bool)refused["status"]);
            Assert.Contains("param is required", (string)refused["message"]);
        }

        [Fact]
        public async Task AuthPeopleAnswersWhatThe5090PinRequestDid()
        {
            JObject auth = await Authorize();
            JObject answer = await Json("api/Request/authPeople", new { nameReader = Reader, xKey = (string)auth["xKey"], tKey = (string)auth["tKey"] });
            Assert.True((bool)answer["status"]);
            Assert.Equal("5090 Authorize Emergency By PinCode Success", (string)answer["message"]);

            Assert.False((bool)(await Json("api/Request/authPeople", new { nameReader = EmptyReader, xKey = (string)auth["xKey"], tKey = (string)auth["tKey"] }))["status"]);
            Assert.False((bool)(await Json("api/Request/authPeople", new { nameReader = Reader, xKey = (string)auth["xKey"], tKey = new string('A', 32) }))["status"]);
        }

        [Fact]
        public void MessageStatus5AnswersAListedStatusAndHandsBackAnUnlistedOne()
        {
            // A listed status maps to its message, while an unlisted one comes back as the same
            // five characters.
            Assert.Equal("PIN ไม่ถูกต้อง", MessageReturn.GetMessageStatus5("90090"));
            Assert.Equal("12345", MessageReturn.GetMessageStatus5("12345"));
        }
    }
}
