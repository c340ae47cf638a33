// Stand-in for the servers the app calls: the security token server (/sts), account recovery (/sts/AccountRecovery), the user and training APIs (/api/User, /api/Training), the SCORM engine (/scorm, with the course preview images under /files) and Amazon SNS (/sns).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TrainingServer
{
    public class Program
    {
        const string SnsNs = "http://sns.amazonaws.com/doc/2010-03-31/";
        static readonly TimeSpan PinWait = TimeSpan.FromMinutes(20);
        static readonly object Gate = new object();

        // The data file, kept in memory; requests change it while the server runs.
        static JObject Data;
        // Access token → user id ("" for a client-credentials token).
        static Dictionary<string, string> Tokens;
        // User id → last PIN and when it was made.
        static Dictionary<string, (string Pin, DateTime At)> Pins;
        // User id → push endpoint given to Subscribe.
        static Dictionary<string, string> Subscriptions;
        // SNS endpoint ARN → platform application ARN and attributes.
        static Dictionary<string, (string App, Dictionary<string, string> Attributes)> Endpoints;
        // SCORM registration id → the results (runtime XML) last posted for it.
        static Dictionary<string, string> ScormResults;

        public static void Main(string[] args) => Start().WaitForShutdown();

        /// <summary>Builds and starts the server; the default URLs come from TRAININGSERVER_URLS (";"-separated).</summary>
        public static WebApplication Start(string[] urls = null)
        {
            urls = urls ?? (Environment.GetEnvironmentVariable("TRAININGSERVER_URLS") ?? "http://127.0.0.1:5210;http://127.0.0.1:443")
                .Split(';', StringSplitOptions.RemoveEmptyEntries);
            Data = Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            Tokens = new Dictionary<string, string>();
            Pins = new Dictionary<string, (string, DateTime)>();
            Subscriptions = new Dictionary<string, string>();
            Endpoints = new Dictionary<string, (string, Dictionary<string, string>)>();
            ScormResults = new Dictionary<string, string>();

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(Program).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            foreach (var url in urls)
            {
                app.Urls.Add(url);
            }

            MapSts(app);
            MapAccountRecovery(app.MapGroup("/sts/AccountRecovery").AddEndpointFilter(async (ctx, next) =>
                TokenUser(ctx.HttpContext, out _) ? await next(ctx) : Results.Unauthorized()));
            MapUser(app.MapGroup("/api/User").AddEndpointFilter(RequireUser));
            MapTraining(app.MapGroup("/api/Training").AddEndpointFilter(RequireUser));
            app.MapPost("/sns", (Func<HttpContext, Task<IResult>>)Sns);
            MapScorm(app.MapGroup("/scorm"));
            app.MapGet("/files/{name}", (string name) =>
            {
                lock (Gate)
                {
                    var file = Str(Data["files"], name);
                    return file == null ? Error(404, "Unknown file " + name + ".") : Results.File(Convert.FromBase64String(file), "image/png");
                }
            });

            app.StartAsync().GetAwaiter().GetResult();
            Console.WriteLine("TrainingServer listening on " + string.Join(", ", urls));
            return app;
        }

        #region STS

        static void MapSts(WebApplication app)
        {
            app.MapGet("/sts/.well-known/openid-configuration", (HttpContext c) =>
            {
                var authority = c.Request.Scheme + "://" + c.Request.Host + "/sts";
                return Json(new JObject
                {
                    ["issuer"] = authority,
                    ["jwks_uri"] = authority + "/.well-known/openid-configuration/jwks",
                    ["token_endpoint"] = authority + "/connect/token",
                    ["userinfo_endpoint"] = authority + "/connect/userinfo",
                    ["revocation_endpoint"] = authority + "/connect/revocation",
                    ["grant_types_supported"] = new JArray("password", "client_credentials"),
                    ["scopes_supported"] = new JArray("openid", "profile", "training"),
                    ["token_endpoint_auth_methods_supported"] = new JArray("client_secret_basic")
                });
            });

            // Tokens are opaque, so there is no signing key to publish.
            app.MapGet("/sts/.well-known/openid-configuration/jwks", () => Json(new JObject { ["keys"] = new JArray() }));

            app.MapPost("/sts/connect/token", async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                lock (Gate)
                {
                    if (!ClientAuthenticated(c))
                    {
                        return OAuthError(401, "invalid_client", "Unknown client or wrong secret.");
                    }

                    string userId;
                    switch ((string)form["grant_type"])
                    {
                        case "password":
                            var user = Users().FirstOrDefault(u => string.Equals(Str(u, "userName"), form["username"], StringComparison.OrdinalIgnoreCase));
                            if (user == null || Str(user, "password") != form["password"])
                            {
                                return OAuthError(400, "unauthorized", "Wrong username or password.");
                            }
                            userId = Str(user, "id");
                            break;
                        case "client_credentials":
                            userId = "";
                            break;
                        default:
                            return OAuthError(400, "unsupported_grant_type", null);
                    }

                    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                    Tokens[token] = userId;
                    return Json(new JObject
                    {
                        ["access_token"] = token,
                        ["expires_in"] = 3600,
                        ["token_type"] = "Bearer",
                        ["scope"] = (string)form["scope"] ?? ""
                    });
                }
            });

            app.MapGet("/sts/connect/userinfo", (HttpContext c) =>
            {
                lock (Gate)
                {
                    if (!TokenUser(c, out var user) || user == null)
                    {
                        return Results.Unauthorized();
                    }
                    return Json(new JObject
                    {
                        ["sub"] = Str(user, "id"),
                        ["preferred_username"] = Str(user, "userName"),
                        ["name"] = Str(user, "firstName") + " " + Str(user, "lastName")
                    });
                }
            });

            app.MapPost("/sts/connect/revocation", async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                lock (Gate)
                {
                    if (!ClientAuthenticated(c))
                    {
                        return OAuthError(401, "invalid_client", null);
                    }
                    Tokens.Remove((string)form["token"] ?? "");
                    return Results.Ok();
                }
            });
        }

        // HTTP Basic client authentication, id and secret form-encoded before base64 (RFC 6749 2.3.1).
        static bool ClientAuthenticated(HttpContext c)
        {
            string header = c.Request.Headers.Authorization;
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(':', 2);
            string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
            return pair.Length == 2 && ((JArray)Data["clients"]).Any(cl => Str(cl, "clientId") == Decode(pair[0]) && Str(cl, "secret") == Decode(pair[1]));
        }

        static IResult OAuthError(int status, string error, string description)
        {
            var body = new JObject { ["error"] = error };
            if (description != null)
            {
                body["error_description"] = description;
            }
            return Json(body, status);
        }

        #endregion

        #region Account recovery

        static void MapAccountRecovery(RouteGroupBuilder g)
        {
            g.MapGet("/FindRedactedUser", (string searchInfo) =>
            {
                lock (Gate)
                {
                    var user = Users().FirstOrDefault(u => !string.IsNullOrEmpty(searchInfo) &&
                        (Same(Str(u, "userName"), searchInfo) || Same(Attribute(u, "Email"), searchInfo)));
                    if (user == null)
                    {
                        return Error(404, "No user matches '" + searchInfo + "'.");
                    }
                    return Json(new JObject
                    {
                        ["id"] = Str(user, "id"),
                        ["redactedEmail"] = RedactEmail(Attribute(user, "Email")),
                        ["redactedMobilePhone"] = RedactPhone(Attribute(user, "CellPhoneNumber"))
                    });
                }
            });

            g.MapPost("/GeneratePin", (string userId, string notificationMedium) =>
            {
                lock (Gate)
                {
                    var user = UserById(userId);
                    if (user == null)
                    {
                        return Error(404, "Unknown user.");
                    }
                    // One PIN per user per waiting time: a second request within it is refused.
                    if (Pins.TryGetValue(userId, out var last) && DateTime.UtcNow - last.At < PinWait)
                    {
                        return Error(400, "Bad Request: a PIN was sent at " + last.At.ToString("HH:mm", CultureInfo.InvariantCulture) +
                            " UTC. Password can only be reset once every " + PinWait.TotalMinutes + " minutes.");
                    }
                    var byEmail = string.Equals(notificationMedium, "Email", StringComparison.OrdinalIgnoreCase);
                    var to = byEmail ? Attribute(user, "Email") : Attribute(user, "CellPhoneNumber");
                    if (string.IsNullOrEmpty(to))
                    {
                        return Error(400, "Bad Request: the user has no " + (byEmail ? "e-mail address." : "mobile phone."));
                    }
                    var pin = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                    Pins[userId] = (pin, DateTime.UtcNow);
                    Console.WriteLine("[AccountRecovery] " + (byEmail ? "E-mail" : "Text") + " (" + notificationMedium + ") to " + to +
                        ": your Northwind Training PIN is " + pin);
                    return Results.Ok();
                }
            });

            g.MapPost("/ForgotUsername", (string email) =>
            {
                lock (Gate)
                {
                    var users = Users().Where(u => !string.IsNullOrEmpty(email) && Same(Attribute(u, "Email"), email)).ToList();
                    if (users.Count == 0)
                    {
                        return Error(404, "No user has the e-mail address '" + email + "'.");
                    }
                    foreach (var user in users)
                    {
                        Console.WriteLine("[AccountRecovery] E-mail to " + email + ": your Northwind Training username is " + Str(user, "userName"));
                    }
                    return Results.Ok();
                }
            });

            g.MapPost("/SetPassword", async (HttpContext c) =>
            {
                var request = await Body(c);
                lock (Gate)
                {
                    var userId = Str(request, "userId");
                    var user = UserById(userId);
                    if (user == null)
                    {
                        return Error(404, "Unknown user.");
                    }
                    if (!Pins.TryGetValue(userId, out var issued) || issued.Pin != Str(request, "pin") || DateTime.UtcNow - issued.At >= PinWait)
                    {
                        return Error(400, "Bad Request: the PIN is wrong or has expired.");
                    }
                    var refused = SetPassword(user, request);
                    if (refused == null)
                    {
                        // The PIN is used up; the waiting time for a new one still runs from its making.
                        Pins[userId] = ("", issued.At);
                    }
                    return refused ?? Results.Ok();
                }
            });
        }

        static IResult SetPassword(JObject user, JObject request)
        {
            var newPassword = Str(request, "newPassword");
            if (string.IsNullOrEmpty(newPassword) || newPassword != Str(request, "confirmPassword"))
            {
                return Error(400, "Bad Request: the new password is empty or does not match its confirmation.");
            }
            user["password"] = newPassword;
            Console.WriteLine("[User] Password changed for " + Str(user, "userName"));
            return null;
        }

        static string RedactEmail(string email)
        {
            if (string.IsNullOrEmpty(email) || !email.Contains('@'))
            {
                return "";
            }
            var at = email.IndexOf('@');
            return email[0] + new string('*', Math.Max(at - 2, 1)) + (at > 1 ? email[at - 1].ToString() : "") + email.Substring(at);
        }

        static string RedactPhone(string phone)
        {
            if (string.IsNullOrEmpty(phone))
            {
                return "";
            }
            var digits = phone.Count(char.IsDigit);
            var seen = 0;
            return new string(phone.Select(ch => char.IsDigit(ch) && ++seen <= digits - 4 ? '*' : ch).ToArray());
        }

        #endregion

        #region User API

        static void MapUser(RouteGroupBuilder g)
        {
            g.MapGet("/Currentuser", (HttpContext c) =>
            {
                lock (Gate)
                {
                    return Json(Public(Me(c)));
                }
            });

            g.MapPost("/SetPassword", async (HttpContext c) =>
            {
                var request = await Body(c);
                lock (Gate)
                {
                    var user = Me(c);
                    var userId = Str(request, "userId");
                    if (!string.IsNullOrEmpty(userId) && userId != Str(user, "id"))
                    {
                        return Error(403, "A user can only change their own password.");
                    }
                    return SetPassword(user, request) ?? Results.Ok();
                }
            });

            g.MapPost("/SetUsername", (HttpContext c, string username) =>
            {
                lock (Gate)
                {
                    var user = Me(c);
                    if (string.IsNullOrWhiteSpace(username))
                    {
                        return Error(400, "Bad Request: the username is empty.");
                    }
                    if (Users().Any(u => u != user && Same(Str(u, "userName"), username)))
                    {
                        return Error(400, "Bad Request: the username '" + username + "' is taken.");
                    }
                    Console.WriteLine("[User] Username of " + Str(user, "id") + " changed from " + Str(user, "userName") + " to " + username);
                    user["userName"] = username;
                    return Results.Ok();
                }
            });

            g.MapGet("/HasUser/{userid}", (string userid) =>
            {
                lock (Gate)
                {
                    return UserById(userid) != null ? Results.Ok() : Error(404, "Unknown user.");
                }
            });
        }

        #endregion

        #region Training API

        static void MapTraining(RouteGroupBuilder g)
        {
            g.MapGet("/GetCourses", (HttpContext c) =>
            {
                lock (Gate)
                {
                    return Json(new JArray(MyCourses(c)));
                }
            });

            g.MapPost("/FindCourses", async (HttpContext c) =>
            {
                var request = await Body(c);
                lock (Gate)
                {
                    var course = request.GetValue("course", StringComparison.OrdinalIgnoreCase) as JObject ?? new JObject();
                    var exact = IsExact(request);
                    return Json(new JArray(MyCourses(c).Where(x =>
                        Matches(Str(x, "id"), Str(course, "id"), exact) && Matches(Str(x, "name"), Str(course, "name"), exact))));
                }
            });

            g.MapGet("/GetCourseValues/{courseid}", (string courseid, string valueType) =>
            {
                lock (Gate)
                {
                    if (!((JArray)Data["courses"]).Any(x => Str(x, "id") == courseid))
                    {
                        return Error(404, "Unknown course " + courseid + ".");
                    }
                    return Json(new JArray(((JArray)Data["courseValues"]).Where(v => Str(v, "courseId") == courseid)));
                }
            });

            g.MapGet("/GetEnrollmentById/{enrollmentid}", (HttpContext c, string enrollmentid) =>
            {
                lock (Gate)
                {
                    var enrollment = MyEnrollments(c).FirstOrDefault(e => Str(e, "id") == enrollmentid);
                    return enrollment != null ? Json(enrollment) : Error(404, "Unknown enrollment " + enrollmentid + ".");
                }
            });

            g.MapPost("/FindEnrollments", async (HttpContext c) =>
            {
                var request = await Body(c);
                lock (Gate)
                {
                    var find = request.GetValue("enrollment", StringComparison.OrdinalIgnoreCase) as JObject ?? new JObject();
                    var exact = IsExact(request);
                    var state = Str(request, "enrollmentState") ?? "all";
                    return Json(new JArray(MyEnrollments(c).Where(e => InState(e, state) &&
                        Matches(Str(e, "id"), Str(find, "id"), exact) &&
                        Matches(Str(e, "courseId"), Str(find, "courseId"), exact) &&
                        Matches(Str(e, "studentId"), Str(find, "studentId"), exact))));
                }
            });

            g.MapGet("/GetConversationsByUser", (HttpContext c) =>
            {
                lock (Gate)
                {
                    return Json(new JArray(MyConversations(c)));
                }
            });

            g.MapGet("/GetConversationById/{conversationid}", (HttpContext c, string conversationid) =>
            {
                lock (Gate)
                {
                    var conversation = MyConversations(c).FirstOrDefault(x => Str(x, "subjectId") == conversationid);
                    return conversation != null ? Json(conversation) : Error(404, "Unknown conversation " + conversationid + ".");
                }
            });

            // A message with the subject id of one of the user's conversations is added to it; any
            // other starts a new conversation under conversation_subject.
            g.MapPost("/AppendMessageToConversation", async (HttpContext c, string conversation_subject) =>
            {
                var qa = await Body(c);
                lock (Gate)
                {
                    var user = Me(c);
                    var coordinatorId = Str(qa, "trainingCoordinatorId");
                    if (string.IsNullOrWhiteSpace(Str(qa, "question")))
                    {
                        return Error(400, "Bad Request: the message is empty.");
                    }
                    if (!MyCoordinators(c).Any(x => Str(x, "id") == coordinatorId))
                    {
                        return Error(400, "Bad Request: unknown training coordinator " + coordinatorId + ".");
                    }
                    if (string.IsNullOrEmpty(Str(qa, "dateSubmitted")))
                    {
                        qa["dateSubmitted"] = DateTimeOffset.UtcNow.ToString("o");
                    }
                    var conversation = MyConversations(c).FirstOrDefault(x => Str(x, "subjectId") == Str(qa, "subjectId"));
                    if (conversation == null)
                    {
                        if (string.IsNullOrWhiteSpace(conversation_subject))
                        {
                            return Error(400, "Bad Request: a new conversation needs a subject.");
                        }
                        conversation = new JObject
                        {
                            ["subjectId"] = "S" + Guid.NewGuid().ToString("N").Substring(0, 8),
                            ["studentId"] = Str(user, "id"),
                            ["subject"] = conversation_subject,
                            ["trainingCoordinatorId"] = coordinatorId,
                            ["exchange"] = new JArray()
                        };
                        ((JArray)Data["conversations"]).Add(conversation);
                    }
                    qa["subjectId"] = conversation["subjectId"];
                    ((JArray)conversation["exchange"]).Add(qa);
                    conversation["status"] = "Submitted";
                    conversation["dateSubmitted"] = qa["dateSubmitted"];
                    Console.WriteLine("[Training] Message from " + Str(user, "userName") + " to coordinator " + coordinatorId + " (" + Str(conversation, "subject") + "): " + Str(qa, "question"));
                    return Json(conversation, 201);
                }
            });

            g.MapDelete("/DeleteConversationById/{conversationid}", (HttpContext c, string conversationid) =>
            {
                lock (Gate)
                {
                    var conversation = MyConversations(c).FirstOrDefault(x => Str(x, "subjectId") == conversationid);
                    if (conversation == null)
                    {
                        return Error(404, "Unknown conversation " + conversationid + ".");
                    }
                    conversation.Remove();
                    return Results.Ok();
                }
            });

            g.MapGet("/GetTrainingCoordinatorsByUser", (HttpContext c) =>
            {
                lock (Gate)
                {
                    return Json(new JArray(MyCoordinators(c)));
                }
            });

            g.MapGet("/Guides", () =>
            {
                lock (Gate)
                {
                    return Json(Data["guides"]);
                }
            });

            g.MapPost("/Subscribe", (HttpContext c, string endpoint) =>
            {
                lock (Gate)
                {
                    var user = Me(c);
                    if (string.IsNullOrEmpty(endpoint))
                    {
                        return Error(400, "Bad Request: no endpoint.");
                    }
                    Subscriptions[Str(user, "id")] = endpoint;
                    Console.WriteLine("[Training] Push endpoint of " + Str(user, "userName") + ": " + endpoint);
                    return Results.StatusCode(201);
                }
            });
        }

        static IEnumerable<JObject> MyEnrollments(HttpContext c)
            => ((JArray)Data["enrollments"]).Cast<JObject>().Where(e => Str(e, "studentId") == Str(Me(c), "id"));

        // The courses the user is enrolled in.
        static IEnumerable<JObject> MyCourses(HttpContext c)
        {
            var ids = MyEnrollments(c).Select(e => Str(e, "courseId")).ToHashSet();
            return ((JArray)Data["courses"]).Cast<JObject>().Where(x => ids.Contains(Str(x, "id")));
        }

        static IEnumerable<JObject> MyConversations(HttpContext c)
            => ((JArray)Data["conversations"]).Cast<JObject>().Where(x => Str(x, "studentId") == Str(Me(c), "id"))
                .OrderByDescending(x => DateTimeOffset.TryParse(Str(x, "dateSubmitted"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d : DateTimeOffset.MinValue);

        // The coordinators of the user's site.
        static IEnumerable<JObject> MyCoordinators(HttpContext c)
            => ((JArray)Data["trainingCoordinators"]).Cast<JObject>().Where(x => Str(x, "siteId") == Claim(Me(c), "SiteId"));

        static bool IsExact(JObject request)
        {
            var type = (Str(request, "searchType") ?? "").ToLowerInvariant();
            return type == "exact" || type == "equalto";
        }

        static bool Matches(string have, string want, bool exact)
            => string.IsNullOrEmpty(want) || (exact ? Same(have, want) : (have ?? "").StartsWith(want, StringComparison.OrdinalIgnoreCase));

        // Every filter selects the open enrollments (neither completed nor expired); Completed adds the
        // completed ones, Expired/Pastdue the expired ones, All/Any/Both (or an unknown name) all.
        // Several names may be given, comma-separated (a flags enum).
        static bool InState(JObject enrollment, string filter)
        {
            string Value(string key) => enrollment["enrollmentValues"]?.FirstOrDefault(v => Str(v, "key") == key)?["value"]?.ToString();
            var completed = !string.IsNullOrEmpty(Value("CompletedUTC"));
            var expired = !completed && DateTime.TryParse(Value("ExpirationUTC"), CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var expiration) && expiration < DateTime.UtcNow;
            var open = !completed && !expired;
            return filter.Split(',').Select(f => f.Trim().ToLowerInvariant()).Any(f => f switch
            {
                "completed" => open || completed,
                "expired" or "pastdue" => open || expired,
                "active" or "started" or "exited" or "pending" or "inprogress" or "inprocessornotstarted" => open,
                _ => true
            });
        }

        #endregion

        #region SCORM engine

        // The engine's registrations are the ones in the enrollments' launch URLs
        // (ScormPlayer ...?registration=R&courseId=C) and those made through POST registrations.
        static void MapScorm(RouteGroupBuilder g)
        {
            // The offline player: the files under scorm.player, zipped.
            g.MapGet("/player", (HttpContext c) =>
            {
                lock (Gate)
                {
                    if (c.Request.Query.ContainsKey("registration"))
                    {
                        return OnlinePlayer(c.Request.Query["registration"], c.Request.Query["courseId"]);
                    }
                    return Zip(((JObject)Data["scorm"]["player"]).Properties().ToDictionary(f => f.Name, f => (string)f.Value));
                }
            });

            // A course's package: its manifest and its page, made from the course's record.
            g.MapGet("/courses/{courseId}/zip", (string courseId) =>
            {
                lock (Gate)
                {
                    var course = ScormCourse(courseId);
                    if (course == null)
                    {
                        return Error(404, "The engine has no package for course " + courseId + ".");
                    }
                    return Zip(new Dictionary<string, string>
                    {
                        ["imsmanifest.xml"] = "<?xml version=\"1.0\"?>\n<manifest identifier=\"" + Xml(courseId) + "\" version=\"" + Xml(Str(course, "version")) +
                            "\"><organizations><organization><title>" + Xml(Str(course, "name")) + "</title><item identifierref=\"SCO1\"><title>" + Xml(Str(course, "name")) +
                            "</title></item></organization></organizations><resources><resource identifier=\"SCO1\" type=\"webcontent\" adlcp:scormType=\"sco\" href=\"course/index_lms_html5.html\"/></resources></manifest>\n",
                        ["course/index_lms_html5.html"] = CoursePage(course, null)
                    });
                }
            });

            g.MapPost("/registrations", async (HttpContext c) =>
            {
                var request = await Body(c);
                lock (Gate)
                {
                    var id = Str(request, "registrationId");
                    var courseId = Str(request, "courseId");
                    if (string.IsNullOrEmpty(id) || ScormCourse(courseId) == null)
                    {
                        return Error(400, "Bad Request: a registration needs an id and a course the engine has.");
                    }
                    var known = RegistrationCourse(id);
                    if (known != null && known != courseId)
                    {
                        return Error(400, "Bad Request: registration " + id + " is for course " + known + ".");
                    }
                    if (known == null)
                    {
                        ((JArray)Data["scorm"]["registrations"]).Add(new JObject { ["id"] = id, ["courseId"] = courseId, ["learner"] = request["learner"] });
                    }
                    Console.WriteLine("[Scorm] Registration " + id + " of course " + courseId + " for learner " + Str(request["learner"], "id"));
                    return Results.NoContent();
                }
            });

            // The offline player's configuration (configuration.js) for the registration.
            g.MapPost("/registrations/{registrationId}/playerConfiguration", async (HttpContext c, string registrationId, string courseId) =>
            {
                var request = await Body(c);
                lock (Gate)
                {
                    var known = RegistrationCourse(registrationId);
                    if (known == null || (!string.IsNullOrEmpty(courseId) && courseId != known) || ScormCourse(known) == null)
                    {
                        return Error(404, "Unknown registration " + registrationId + " for course " + courseId + ".");
                    }
                    var configuration = new JObject
                    {
                        ["registrationId"] = registrationId,
                        ["courseId"] = known,
                        ["forOffline"] = request["forOffline"],
                        ["contentUrl"] = "../Courses/" + known + "/course/index_lms_html5.html?registration=" + registrationId + "&courseId=" + known,
                        ["resultsUrl"] = "offline-results.html",
                        ["runtime"] = ScormResults.TryGetValue(registrationId, out var runtime) ? runtime : null
                    };
                    return Json(new JObject { ["legacyData"] = "var configuration = " + configuration.ToString(Formatting.None) + ";" });
                }
            });

            g.MapPost("/registrations/{registrationId}/results", async (HttpContext c, string registrationId) =>
            {
                var request = await Body(c);
                lock (Gate)
                {
                    if (RegistrationCourse(registrationId) == null)
                    {
                        return Error(404, "Unknown registration " + registrationId + ".");
                    }
                    if (string.IsNullOrEmpty(Str(request, "legacyData")))
                    {
                        return Error(400, "Bad Request: no results.");
                    }
                    ScormResults[registrationId] = Str(request, "legacyData");
                    Console.WriteLine("[Scorm] Results of registration " + registrationId + ": " + Str(request, "legacyData"));
                    return Results.NoContent();
                }
            });
        }

        // The course if the engine has its package (scorm.packages), else null.
        static JObject ScormCourse(string courseId)
            => ((JArray)Data["scorm"]["packages"]).Any(p => Str(p, "courseId") == courseId)
                ? ((JArray)Data["courses"]).Cast<JObject>().FirstOrDefault(x => Str(x, "id") == courseId) : null;

        // The course of a registration, or null when the engine does not know it.
        static string RegistrationCourse(string registrationId)
        {
            var made = ((JArray)Data["scorm"]["registrations"]).FirstOrDefault(r => Str(r, "id") == registrationId);
            if (made != null)
            {
                return Str(made, "courseId");
            }
            foreach (var enrollment in ((JArray)Data["enrollments"]).Cast<JObject>())
            {
                var launch = enrollment["enrollmentValues"]?.FirstOrDefault(v => Str(v, "key") == "ScormPlayer");
                if (launch != null && Uri.TryCreate(Str(launch, "value"), UriKind.Absolute, out var uri) &&
                    System.Web.HttpUtility.ParseQueryString(uri.Query)["registration"] == registrationId)
                {
                    return Str(enrollment, "courseId");
                }
            }
            return null;
        }

        // The course played online (the enrollment's launch URL).
        static IResult OnlinePlayer(string registrationId, string courseId)
        {
            var known = RegistrationCourse(registrationId);
            var course = ScormCourse(known);
            if (course == null || (!string.IsNullOrEmpty(courseId) && courseId != known))
            {
                return Error(404, "Unknown registration " + registrationId + ".");
            }
            return Results.Content(CoursePage(course, registrationId), "text/html", Encoding.UTF8);
        }

        static string CoursePage(JObject course, string registrationId)
            => "<!DOCTYPE html>\n<html><head><title>" + Xml(Str(course, "name")) + "</title></head><body><h1>" + Xml(Str(course, "name")) + "</h1>" +
                Str(course, "description") + (registrationId == null ? "" : "<p>Registration " + Xml(registrationId) + "</p>") + "</body></html>\n";

        static IResult Zip(Dictionary<string, string> files)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(file.Key).Open()))
                    {
                        writer.Write(file.Value);
                    }
                }
            }
            return Results.File(stream.ToArray(), "application/zip");
        }

        #endregion

        #region SNS (AWS query protocol)

        static async Task<IResult> Sns(HttpContext c)
        {
            var form = await c.Request.ReadFormAsync();
            var attributes = new Dictionary<string, string>();
            for (var i = 1; form.ContainsKey("Attributes.entry." + i + ".key"); i++)
            {
                attributes[form["Attributes.entry." + i + ".key"]] = form["Attributes.entry." + i + ".value"];
            }
            string action = form["Action"];
            lock (Gate)
            {
                switch (action)
                {
                    case "CreatePlatformEndpoint":
                        string app = form["PlatformApplicationArn"], token = form["Token"];
                        if (string.IsNullOrEmpty(app) || string.IsNullOrEmpty(token))
                        {
                            return SnsError(400, "InvalidParameter", "Invalid parameter: PlatformApplicationArn and Token are required");
                        }
                        if (form.ContainsKey("CustomUserData"))
                        {
                            attributes["CustomUserData"] = form["CustomUserData"];
                        }
                        // As SNS does: the same token with the same attributes gives the existing endpoint back.
                        var existing = Endpoints.FirstOrDefault(e => e.Value.App == app && e.Value.Attributes["Token"] == token);
                        if (existing.Key != null)
                        {
                            if (attributes.Any(a => !existing.Value.Attributes.TryGetValue(a.Key, out var v) || v != a.Value))
                            {
                                return SnsError(400, "InvalidParameter", "Invalid parameter: Token Reason: Endpoint " + existing.Key +
                                    " already exists with the same Token, but different attributes.");
                            }
                            return SnsResult(action, "<EndpointArn>" + existing.Key + "</EndpointArn>");
                        }
                        var arn = app.Replace(":app/", ":endpoint/") + "/" + Guid.NewGuid();
                        attributes["Token"] = token;
                        attributes.TryAdd("Enabled", "true");
                        Endpoints[arn] = (app, attributes);
                        Console.WriteLine("[SNS] Endpoint " + arn + " created for token " + token);
                        return SnsResult(action, "<EndpointArn>" + arn + "</EndpointArn>");
                    case "GetEndpointAttributes":
                    case "SetEndpointAttributes":
                        if (!Endpoints.TryGetValue(form["EndpointArn"].ToString(), out var endpoint))
                        {
                            return SnsError(404, "NotFound", "Endpoint does not exist");
                        }
                        if (action == "GetEndpointAttributes")
                        {
                            return SnsResult(action, "<Attributes>" + string.Concat(endpoint.Attributes.Select(a =>
                                "<entry><key>" + Xml(a.Key) + "</key><value>" + Xml(a.Value) + "</value></entry>")) + "</Attributes>");
                        }
                        foreach (var a in attributes)
                        {
                            endpoint.Attributes[a.Key] = a.Value;
                        }
                        Console.WriteLine("[SNS] Endpoint " + form["EndpointArn"] + " set " + string.Join(", ", attributes.Select(a => a.Key + "=" + a.Value)));
                        return SnsResult(action, null);
                    default:
                        return SnsError(400, "InvalidAction", "The action " + action + " is not valid for this web service.");
                }
            }
        }

        static IResult SnsResult(string action, string result)
            => Results.Content("<" + action + "Response xmlns=\"" + SnsNs + "\">" + (result == null ? "" : "<" + action + "Result>" + result + "</" + action + "Result>") +
                "<ResponseMetadata><RequestId>" + Guid.NewGuid() + "</RequestId></ResponseMetadata></" + action + "Response>", "text/xml", Encoding.UTF8);

        static IResult SnsError(int status, string code, string message)
            => Results.Content("<ErrorResponse xmlns=\"" + SnsNs + "\"><Error><Type>Sender</Type><Code>" + code + "</Code><Message>" + Xml(message) +
                "</Message></Error><RequestId>" + Guid.NewGuid() + "</RequestId></ErrorResponse>", "text/xml", Encoding.UTF8, status);

        static string Xml(string s) => SecurityElement.Escape(s ?? "");

        #endregion

        #region Helpers

        static JObject Parse(string json)
            => JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? new JObject();

        static async Task<JObject> Body(HttpContext c)
        {
            using (var reader = new StreamReader(c.Request.Body))
            {
                return Parse(await reader.ReadToEndAsync());
            }
        }

        static IResult Json(JToken body, int status = 200)
            => Results.Content(body.ToString(Formatting.None), "application/json", Encoding.UTF8, status);

        static IResult Error(int status, string message) => Json(new JObject { ["message"] = message }, status);

        // Property names are matched without regard to case, values as text (enums by name).
        static string Str(JToken o, string name)
            => (o as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase) is JValue v && v.Value != null ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : null;

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static IEnumerable<JObject> Users() => ((JArray)Data["users"]).Cast<JObject>();

        static JObject UserById(string id) => Users().FirstOrDefault(u => Str(u, "id") == id);

        static string Attribute(JObject user, string name) => Str(user["attributes"], name);

        static string Claim(JObject user, string name) => Str(user["claims"]?.FirstOrDefault(cl => Str(cl, "name") == name), "value");

        // The user as the API shows it: without the password.
        static JObject Public(JObject user)
        {
            var copy = (JObject)user.DeepClone();
            copy.Remove("password");
            return copy;
        }

        // True for any valid bearer token; user is null for a client-credentials token.
        static bool TokenUser(HttpContext c, out JObject user)
        {
            user = null;
            string header = c.Request.Headers.Authorization;
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            lock (Gate)
            {
                if (!Tokens.TryGetValue(header.Substring(7).Trim(), out var userId))
                {
                    return false;
                }
                user = UserById(userId);
                return true;
            }
        }

        static async ValueTask<object> RequireUser(EndpointFilterInvocationContext ctx, EndpointFilterDelegate next)
        {
            if (!TokenUser(ctx.HttpContext, out var user) || user == null)
            {
                return Results.Unauthorized();
            }
            ctx.HttpContext.Items["user"] = user;
            return await next(ctx);
        }

        static JObject Me(HttpContext c) => (JObject)c.Items["user"];

        #endregion
    }
}
