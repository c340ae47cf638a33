/*
 * Talks to a SCORM engine over HTTP. The constructor picks the base path and credentials from the
 * embedded JSON configuration for the current build. It also sets up one HttpClient with tenant,
 * JSON Accept and Basic authorization headers, and every later request reuses that client.
 * RefreshAuthToken, GetAuthToken and GetCourseList each append a fixed segment to the base path
 * and send one request. They return the body, the parsed token or the deserialized course list.
 * GetAuthToken and GetCourseList keep their reply in the shared _response field and dispose it in
 * their finally blocks. Refused or failed requests yield an empty string or the default course
 * list.
 */
using Common.Configuration;
using MilaTor.Configuration;
using MilaTor.Models;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Essentials;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;

namespace MilaTor.Scripts
{
    public class AppServerService
    {
        /// <summary>
        /// Created once in the constructor and shared by all requests, so the default headers set
        /// there go out with every call.
        /// </summary>
        private HttpClient _client;

        /// <summary>
        /// Holds the latest reply of GetAuthToken or GetCourseList; each assigns it and disposes it
        /// in its finally block, so after such a call it refers to a disposed message.
        /// </summary>
        HttpResponseMessage _response = new HttpResponseMessage();

        /// <summary>
        /// Stays null when the current configuration is neither mobile development nor mobile
        /// production.
        /// </summary>
        string ScormEngineBasePath;

        public AppServerService()
        {
            ConfigurationConstants.ConfigurationEnum currentConfiguration = ConfigurationConstants.CurrentConfiguration;

            string username = "";
            string password = "";

            if (currentConfiguration == ConfigurationConstants.ConfigurationEnum.MobileDevelopment)
            {
                // ConfigurationKeyValues.Config is read as a JSON document, and the keys are
                // looked up under its MobileDevelopmentBuild section.
                IConfigurationRoot configuration = new ConfigurationBuilder().AddJsonStream(new MemoryStream(ConfigurationKeyValues.Config)).Build();

                ScormEngineBasePath = configuration.GetSection("MobileDevelopmentBuild").GetSection("ScormEngineBasePath").Value;

                username = configuration.GetSection("MobileDevelopmentBuild").GetSection("ScormEngineUsername").Value;

                password = configuration.GetSection("MobileDevelopmentBuild").GetSection("ScormEnginePassword").Value;
            }
            else if (currentConfiguration == ConfigurationConstants.ConfigurationEnum.MobileProduction)
            {
                IConfigurationRoot configuration = new ConfigurationBuilder().AddJsonStream(new MemoryStream(ConfigurationKeyValues.Config)).Build();

                ScormEngineBasePath = configuration.GetSection("MobileProduction").GetSection("ScormEngineBasePath").Value;

                username = configuration.GetSection("MobileProduction").GetSection("ScormEngineUsername").Value;

                password = configuration.GetSection("MobileProduction").GetSection("ScormEnginePassword").Value;
            }

            HttpClientHandler clientHandler = new HttpClientHandler();

            // Automatic lets the handler choose a client certificate from the available ones on
            // its own when a server asks for one.
            clientHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;

            _client = new HttpClient(clientHandler);

            // The credentials are the UTF-8 bytes of username:password in Base64: user a and
            // password b give a:b, then YTpi. With an unmatched configuration both parts are empty
            // and the header is still added.
            var authToken = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));

            _client.DefaultRequestHeaders.Add("engineTenantName", "default");

            _client.DefaultRequestHeaders.Add("Accept", "application/json");

            _client.DefaultRequestHeaders.Add("authorization", "Basic " + authToken);
        }

        public async Task<string> RefreshAuthToken()
        {
            string authToken = "";

            // The URI is built outside the try, so a null or malformed base path throws to the
            // caller instead of yielding an empty token.
            Uri uri = new Uri(ScormEngineBasePath + "/refreshToken");

            try
            {
                HttpResponseMessage response = await _client.GetAsync(uri);

                // A non-success status or any caught exception leaves the empty string as the
                // result.
                if(response.IsSuccessStatusCode)
                {
                    authToken = await response.Content.ReadAsStringAsync();
                }
            }
            catch(Exception e)
            {

            }

            return authToken;
        }

        public async Task<string> GetAuthToken()
        {
            var authToken = "";

            // The body asks for all four scopes and an expiry 30 minutes after the current UTC
            // time; FFF drops trailing zero digits, so 500 ms prints as .5.
            string requestBody = "{ \"permissions\": { \"scopes\" : [\"read\",\"admin\",\"write\",\"delete\"] }, \"expiry\" : \""
                + string.Format("{0:yyyy-MM-ddTHH:mm:ss.FFFZ}", DateTime.UtcNow.AddMinutes(30.0)) + "\" }";

            try
            {
                var content = new StringContent(requestBody, Encoding.UTF8, "application/json");

                //Request auth token from the server
                Uri uri = new Uri(ScormEngineBasePath + "appManagement/token");

                try
                {
                    _response = await _client.PostAsync(uri, content);

                    if (_response.IsSuccessStatusCode)
                    {
                        JObject responseObj = JObject.Parse(_response.Content.ReadAsStringAsync().Result);

                        // Every property of the reply is visited and each overwrites authToken, so
                        // with several properties the value of the last one is returned.
                        foreach (var o in responseObj)
                        {
                            authToken = o.Value.ToString();
                        }

                        return authToken;
                    }
                    else
                    {
                        Console.WriteLine($"\tSTATUS CODE: {_response.StatusCode}");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("\tERROR: " + e.Message);
                }
                finally
                {
                    // If PostAsync threw, _response still refers to the previous reply, which is
                    // disposed again here.
                    _response.Dispose();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("\tERROR: " + e.Message);
            }

            return authToken;
        }

        public async Task<List<CourseItem>> GetCourseList()
        {
            string responseJson = "";

            // On a non-success status, or an exception before the deserialized value is assigned,
            // the courses returned are those of this freshly created object.
            AppServerResponse response = new AppServerResponse();

            Uri uri = new Uri(ScormEngineBasePath + "courses");

            try
            {

                _response = await _client.GetAsync(uri);

                if (_response.IsSuccessStatusCode)
                {
                    responseJson = await _response.Content.ReadAsStringAsync();

                    Console.WriteLine(responseJson);

                    response = JsonConvert.DeserializeObject<AppServerResponse>(responseJson);

                    Console.WriteLine(response.courses.Count);

                    return response.courses;
                }
                else
                {
                    Console.WriteLine($"Get course list failed with a {_response.StatusCode}");

                    return response.courses;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("\tERROR: " + e.Message);

                return response.courses;
            }
            finally
            {
                //Release Response; the client stays open for this service's later requests
                _response.Dispose();
            }
        }
    }
}
