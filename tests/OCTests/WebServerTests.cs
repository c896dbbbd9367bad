/*
 * Drives the service's web server over HTTP on the fixture's WebAppPort. A cookie container
 * carries the session from api/auth/login into later requests. Each test enrolls a region "Hall"
 * with maximum 20, logging in unless told not to, then checks the JSON API for auth, regions and
 * occupancy logs, the HTML pages behind Basic auth, image saving through ServiceActionHandler, a
 * clash on the port, and the Swagger description. Refusals checked are 400 for missing or
 * malformed input, 401 without credentials, 404 for unknown region ids and 500 when a page
 * template is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OCCommon.Services.Remoting.Types.ServiceActionTypes;
using OCService.Services.DataStore;
using OCService.Services.ServiceMgr.Types;
using OCService.Services.WebServer;
using Const = OCService.Services.WebServer.Types.Const;
using Prism.Ioc;
using Xunit;

namespace OCTests
{
    [Collection("Service")]
    public class WebServerTests
    {
        private readonly ServiceFixture _service;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own client and cookies
        /// and no login leaks between tests.
        /// </summary>
        private readonly HttpClient _http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
            { BaseAddress = new Uri($"http://localhost:{ServiceFixture.WebAppPort}/") };

        public WebServerTests(ServiceFixture service) => _service = service;

        /// <summary>
        /// Every call enrolls another region, so assertions find the region by the returned id and
        /// never by position.
        /// </summary>
        private async Task<Guid> Start(bool login = true)
        {
            var region = await _service.StartWithRegion("Hall", 20, new OccupancyLogItem(3, 5, 2, true));
            if (login) Assert.Equal(HttpStatusCode.OK, (await Post("api/auth/login", "{username:'admin',password:'pw'}")).StatusCode);
            return region;
        }

        private Task<HttpResponseMessage> Post(string url, string json) =>
            _http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));

        private async Task<JToken> Get(string url) => JToken.Parse(await _http.GetStringAsync(url));

        private async Task<HttpStatusCode> Status(string url) => (await _http.GetAsync(url)).StatusCode;

        [Fact]
        public async Task Auth_LoginSetsTheCookie_MeNamesTheUser_LogoutClearsIt()
        {
            await Start(login: false);
            // A body without a password is 400, a wrong password 401, and api/auth/me stays 401
            // until a login succeeds.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post("api/auth/login", "{username:'admin'}")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Post("api/auth/login", "{username:'admin',password:'bad'}")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, await Status("api/auth/me"));

            Assert.Equal(HttpStatusCode.OK, (await Post("api/auth/login", "{username:'admin',password:'pw'}")).StatusCode);
            Assert.Equal("admin", (string)(await Get("api/auth/me"))["username"]);
            // Logout is a GET; afterwards the cleared session makes api/regions refuse the client.
            await _http.GetAsync("api/auth/logout");
            Assert.Equal(HttpStatusCode.Unauthorized, await Status("api/regions"));
        }

        [Fact]
        public async Task Regions_ListedAndRead_OccupancySetAndReset()
        {
            var region = await Start();
            Assert.Equal(20, (int)(await Get("api/regions")).Single(r => (Guid)r["id"] == region)["max_occupancy"]);
            Assert.Equal("Hall", (string)(await Get($"api/regions/{region}"))["name"]);
            Assert.Equal(HttpStatusCode.NotFound, await Status($"api/regions/{Guid.NewGuid()}"));
            Assert.Equal(HttpStatusCode.NotFound, (await Post($"api/regions/{Guid.NewGuid()}/set_occupancy", "{occupancy:7}")).StatusCode);
            // An unknown id gives 404 even with a valid body, while an empty body for a known
            // region gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post($"api/regions/{region}/set_occupancy", "")).StatusCode);

            await Post($"api/regions/{region}/set_occupancy", "{occupancy:7}");
            var log = await Get($"api/occupancy/log?region_id={region}");
            // 7 is the occupancy just set, 20 the region's maximum, and total_in stays 5 from the
            // seeded log because only occupancy was sent.
            Assert.Equal((7, 20, 5L), ((int)log["occupancy"], (int)log["max_occupancy"], (long)log["total_in"]));
            await Post($"api/regions/{region}/reset_occupancy", "");
            await Post($"api/regions/{region}/reset_totals", "");
            log = await Get($"api/occupancy/log?region_id={region}");
            Assert.Equal((0, 0L, 0L), ((int)log["occupancy"], (long)log["total_in"], (long)log["total_out"]));
        }

        [Fact]
        public async Task Occupancy_LogsInTheRange_BadOrUnknownRequestsRefused()
        {
            var region = await Start();
            var from = DateTime.UtcNow.AddMinutes(-1);
            // The body may carry totals as well; here 9 in and 2 out are recorded with occupancy
            // 7.
            await Post($"api/regions/{region}/set_occupancy", "{occupancy:7,total_in:9,total_out:2}");
            // The "o" format gives round-trip ISO 8601 times.
            string Logs(DateTime start, DateTime end) => $"api/occupancy/logs?region_id={region}&start_time={start:o}&end_time={end:o}";

            Assert.Contains(await Get(Logs(from, DateTime.UtcNow.AddMinutes(1))), l => (int)l["occupancy"] == 7 && (long)l["total_in"] == 9);
            // A range from a day before until one minute before the update holds no log from this
            // test.
            Assert.Empty(await Get(Logs(from.AddDays(-1), from)));
            // Leaving out start_time and end_time is a bad request.
            Assert.Equal(HttpStatusCode.BadRequest, await Status($"api/occupancy/logs?region_id={region}"));
            Assert.Equal(HttpStatusCode.NotFound, await Status($"api/occupancy/log?region_id={Guid.NewGuid()}"));
        }

        [Fact]
        public async Task WebPages_BasicChallengeThenCookie_RegionPageWithUploadedImage()
        {
            var region = await Start(login: false);
            var challenge = await _http.GetAsync("web/regions");
            Assert.Equal(HttpStatusCode.Unauthorized, challenge.StatusCode);
            Assert.Equal("Basic", challenge.Headers.WwwAuthenticate.Single().Scheme);

            // "admin" without a colon and password is refused; "admin:pw" is accepted. After the
            // header is removed, the later page requests rely on the cookie from that login.
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin")));
            Assert.Equal(HttpStatusCode.Unauthorized, await Status("web/regions"));
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:pw")));
            Assert.Contains($"/web/region/?region_id={region}", await _http.GetStringAsync("web/regions"));
            _http.DefaultRequestHeaders.Authorization = null;
            Assert.Equal(HttpStatusCode.NotFound, await Status($"web/region/?region_id={Guid.NewGuid()}"));
            Assert.Equal(HttpStatusCode.BadRequest, await Status("web/region/"));
            // Moving the template away turns the regions page into a 500, and finally puts it back
            // so later tests still find it.
            var template = Path.Combine(Const.HtmlDir, "template-regions.html");
            File.Move(template, template + ".away");
            try
            {
                Assert.Equal(HttpStatusCode.InternalServerError, await Status("web/regions"));
            }
            finally
            {
                File.Move(template + ".away", template);
            }

            // SaveImage is given a copy in the temp folder, not the shipped region.png.
            var image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            File.Copy(Path.Combine(Const.HtmlImageDir, "region.png"), image);
            Assert.True(_service.Container.Resolve<ServiceActionHandler>().SaveImage(region, true, image));
            var page = await _http.GetStringAsync($"web/region/?region_id={region}");
            // The page refers to the saved over-image for the region and to the come-in image, and
            // the saved image is served as image/png.
            Assert.Contains($"/web/images/over-{region}.png", page);
            Assert.Contains("/web/images/come-in.png", page);
            Assert.Equal("image/png", (await _http.GetAsync($"web/images/over-{region}.png")).Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public async Task Start_FailsWhileThePortIsTaken()
        {
            // The fixture's server holds the port, so a second WebServerSvc with the same settings
            // must fail to start.
            await _service.Container.Resolve<IWebServerSvc>().Start();
            await Assert.ThrowsAnyAsync<Exception>(() => new WebServerSvc().Start());
        }

        [Fact]
        public async Task Swagger_DescribesTheApi()
        {
            await Start(login: false);
            // The generated description must include the POST on set_occupancy, and the UI page
            // lists the logs GET.
            Assert.NotNull((await Get("swagger/docs/v1"))["paths"]["/api/regions/{regionId}/set_occupancy"]["post"]);
            Assert.Contains("GET /api/occupancy/logs", await _http.GetStringAsync("swagger/ui/index"));
        }
    }
}
