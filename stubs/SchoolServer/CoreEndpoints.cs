// Stands in for the school services the framework (001-003) calls: base address, cloud account look-ups,
// token, user details, activities, school details/logo, photos, devices and configurations.
using System.Text.Json;

namespace SchoolServer;

public static class CoreEndpoints
{
    public static void Map(WebApplication app)
    {
        var config = app.Configuration;

        // Base address of a school: its own prefix on this server, ending in "/" (the app appends paths to it); empty body = inactive school.
        app.MapGet("/proxy/baseurl/mcas/{schoolId}", (string schoolId, HttpContext ctx, SchoolState s) =>
        {
            var school = s.School(schoolId);
            if (school == null) return Results.NotFound();
            return Results.Text(school.Active ? $"{ctx.OwnAddress()}/schools/{school.ID}/" : "", "text/plain");
        });

        app.MapGet("/api/v1/mcas/user/schoolcontactinfo", (string applicationId, string applicationSecret, string email, SchoolState s) =>
        {
            if (!Auth.ApplicationOk(config, applicationId, applicationSecret)) return Auth.Unauthorized();
            return Results.Json(s.Seed.Contacts
                .Where(c => !string.IsNullOrEmpty(email) && string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase))
                .Select(c => new { SchoolID = c.SchoolID, ContactID = c.ID.ToString() }));
        });

        app.MapGet("/api/v1/mcas/user/hashpassword", (string applicationId, string applicationSecret, string password) =>
        {
            if (!Auth.ApplicationOk(config, applicationId, applicationSecret)) return Auth.Unauthorized();
            if (string.IsNullOrEmpty(password)) return Results.BadRequest();
            return SchoolServerHost.JsonString(SchoolState.HashPassword(password));
        });

        app.MapPost("/token", async (HttpContext ctx, SchoolState s) =>
        {
            if (!ctx.Request.HasFormContentType) return TokenError("invalid_request", "Form body expected.");
            var f = await ctx.Request.ReadFormAsync();
            if (!Auth.ApplicationOk(config, f["application_id"], f["application_secret"])) return TokenError("invalid_client", "Unknown application.");
            if (f["grant_type"] != "password") return TokenError("unsupported_grant_type", "Only password grants are supported.");
            if (!string.Equals(f["userType"], "mcas", StringComparison.OrdinalIgnoreCase)) return TokenError("invalid_request", "Unsupported user type.");
            string password = f["password"];
            if (!string.Equals(f["isPasswordHash"], "true", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(password))
                password = SchoolState.HashPassword(password);
            var token = Auth.Issue(s, config, f["schoolid"], f["username"], password);
            if (token == null) return TokenError("invalid_grant", "The user name or password is incorrect.");
            var scope = JsonSerializer.Serialize(token.Scope.Select(a => new { SchoolID = a.SchoolId, ContactID = a.ContactId.ToString() }));
            return Results.Json(new Dictionary<string, object>
            {
                ["access_token"] = token.Token,
                ["token_type"] = "bearer",
                ["expires_in"] = (int)(token.ExpiresUtc - DateTime.UtcNow).TotalSeconds,
                ["school_scope"] = scope
            });
        });

        app.MapGet("/api/v1/devices/getParentAppMinimumVersion", (SchoolState s) => SchoolServerHost.JsonString(s.MinimumAppVersion));

        var api = app.MapGroup("/api/v1").RequireToken();

        api.MapGet("/mcas/user/details", (HttpContext ctx, SchoolState s) => Results.Json(UserDto(s, ctx.Caller().Contact)));

        api.MapGet("/mcas/user/userlist", (HttpContext ctx, SchoolState s) =>
            Results.Json(ctx.Caller().Token.Scope.Select(a => s.Contact(a.SchoolId, a.ContactId)).Where(c => c != null).Select(c => UserDto(s, c))));

        api.MapPost("/mcas/user/saveUserActivity", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var b = await ctx.Body();
            if (b.ValueKind != JsonValueKind.Object) return Results.BadRequest();
            var userId = b.GetInt("UserID") ?? b.GetInt("PersonID") ?? caller.Contact.ID;
            var studentId = b.GetInt("StudentID") ?? 0;
            if (userId != caller.Contact.ID || (studentId != 0 && !caller.Contact.Pupils.Contains(studentId)))
                return Results.BadRequest(new { Message = "Activity does not belong to the signed-in contact." });
            var activity = new UserActivity(caller.School.ID, userId, studentId, b.Get("ActivityTypeID") ?? b.Get("ChangeType"),
                b.Get("ActivityDescription") ?? b.Get("Log"), b.Get("ActivitySource") ?? "MCAS App",
                b.Get("ActivityDateTime") ?? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            lock (s.Sync) s.Activities.Add(activity);
            return Results.Json(true);
        });

        api.MapGet("/school/details/{schoolId}", (string schoolId, HttpContext ctx, SchoolState s) =>
        {
            var school = s.School(schoolId);
            if (school == null || !ctx.Caller().Token.Scope.Any(a => a.SchoolId == schoolId)) return Results.NotFound();
            return Results.Json(SchoolDto(school));
        });

        api.MapPost("/school/logo", (HttpContext ctx) => SchoolServerHost.JsonString("data:image/jpg;base64," + ctx.Caller().School.Logo));

        api.MapGet("/person/rawphoto/{id:int}", (int id, HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var contacts = caller.Token.Scope.Where(a => a.SchoolId == caller.School.ID).Select(a => s.Contact(a.SchoolId, a.ContactId)).ToList();
            var photo = contacts.FirstOrDefault(c => c.ID == id)?.Photo
                ?? contacts.SelectMany(s.PupilsOf).FirstOrDefault(p => p.ID == id)?.Photo;
            if (photo == null && caller.School.Staff.Any(x => x.ID == id)) return SchoolServerHost.JsonString("");
            return photo == null ? Results.NotFound() : SchoolServerHost.JsonString("data:image/jpg;base64," + photo);
        });

        api.MapPost("/devices/register", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var b = await ctx.Body();
            var deviceId = b.Get("UniqueDeviceID");
            var type = (b.Get("DeviceType") ?? "").ToUpperInvariant() switch { "IOS" => 1, "ANDROID" => 2, _ => 0 };
            if (b.GetInt("UserID") != caller.Contact.ID || string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(b.Get("DeviceToken")) || type == 0)
                return Results.Text("false");
            lock (s.Sync)
            {
                var d = s.Devices.FirstOrDefault(x => x.SchoolId == caller.School.ID && x.PersonID == caller.Contact.ID && x.UniqueDeviceID == deviceId);
                if (d == null) s.Devices.Add(d = new DeviceRegistration { PersonDeviceID = ++s.NextId, SchoolId = caller.School.ID, PersonID = caller.Contact.ID, UniqueDeviceID = deviceId });
                d.DeviceToken = b.Get("DeviceToken");
                d.DeviceTypeID = type;
                d.AppVersion = b.Get("AppVersion");
                d.DeviceVersion = b.Get("DeviceVersion");
            }
            return Results.Text("true");
        });

        api.MapPost("/devices/deregister", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var b = await ctx.Body();
            var userId = b.GetInt("UserID");
            if (userId != caller.Contact.ID) return Results.Text("false");
            lock (s.Sync)
                return Results.Text(s.Devices.RemoveAll(x => x.SchoolId == caller.School.ID && x.PersonID == userId && x.UniqueDeviceID == b.Get("UniqueDeviceID")) > 0 ? "true" : "false");
        });

        api.MapPost("/devices/update", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var b = await ctx.Body();
            lock (s.Sync)
            {
                var found = s.Devices.Where(x => x.SchoolId == caller.School.ID && x.UniqueDeviceID == b.Get("UniqueDeviceID")
                    && caller.Token.Scope.Contains((x.SchoolId, x.PersonID))).ToList();
                foreach (var d in found)
                {
                    d.DeviceToken = b.Get("DeviceToken") ?? d.DeviceToken;
                    d.AppVersion = b.Get("AppVersion") ?? d.AppVersion;
                    d.DeviceVersion = b.Get("DeviceVersion") ?? d.DeviceVersion;
                }
                return Results.Text(found.Count > 0 ? "true" : "false");
            }
        });

        api.MapGet("/devices/registeredDevices", (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            lock (s.Sync)
                return Results.Json(s.Devices.Where(x => x.SchoolId == caller.School.ID && x.PersonID == caller.Contact.ID)
                    .Select(x => new { x.PersonDeviceID, x.PersonID, x.UniqueDeviceID, x.DeviceTypeID, x.DeviceToken }).ToList());
        });

        api.MapGet("/mcas/configurations", (HttpContext ctx, SchoolState s) =>
            Results.Json(new { Table = Configuration(s, ctx.Caller().School).Select(kv => new { KeyName = kv.Key, KeyValue = kv.Value }) }));

        api.MapGet("/mcas/configuration/{key}", (string key, HttpContext ctx, SchoolState s) =>
            Configuration(s, ctx.Caller().School).TryGetValue(key, out var v) ? SchoolServerHost.JsonString(v) : Results.Content("null", "application/json"));
    }

    static IResult TokenError(string error, string description) =>
        Results.Json(new { error, error_description = description }, statusCode: StatusCodes.Status400BadRequest);

    public static Dictionary<string, string> Configuration(SchoolState s, School school)
    {
        var all = s.Settings(school);
        all["ParentAppMinimumVersion"] = s.MinimumAppVersion;
        return all;
    }

    public static object SchoolDto(School school) => new
    {
        ID = school.ID,
        school.SchoolName,
        school.LEAID,
        Address = new
        {
            FormattedAddress = school.Address?.Formatted,
            school.Address?.BuildingNameNumber,
            school.Address?.Street,
            school.Address?.Town,
            school.Address?.AdministrativeArea,
            school.Address?.PostCode
        },
        Telephone = new { Number = school.Telephone },
        Email = new { Address = school.Email }
    };

    public static object UserDto(SchoolState s, Contact c)
    {
        var school = s.School(c.SchoolID);
        var pupils = s.PupilsOf(c).ToList();
        return new
        {
            UserID = c.ID,
            c.FullName,
            UserEmail = c.Email,
            StudentID = pupils.FirstOrDefault()?.ID ?? 0,
            Students = pupils.Select(p => StudentDto(s, school, p)).ToList(),
            ErrorMessage = (string)null,
            c.FirstName,
            c.LastName
        };
    }

    static object StudentDto(SchoolState s, School school, Pupil p)
    {
        var (w, h) = ImageSize(p.Photo);
        return new
        {
            SchoolID = school.ID,
            school.SchoolName,
            p.ID,
            p.FirstName,
            p.MiddleName,
            p.LastName,
            StudentPhoto = p.Photo,
            StudentPhotoHeight = h,
            StudentPhotoWidth = w,
            StudentAge = p.Age(DateTime.Today),
            ShowStudentDetails = true,
            p.TutorGroup,
            p.YearGroupID,
            p.StudentGroups,
            HasParentConsents = school.ConsentTypes.Count > 0,
            HasInstalmentsOrOutstandingPayments = HasOutstanding(s, school.ID, p.ID),
            IsStudentInMCASAdmissionGroups = p.Admission,
            IsShowAdmissionForm = p.Admission,
            AdmissionFormSubmitStatuses = AdmissionStatuses(s, school.ID, p.ID),
            p.ShowDinnerMoney,
            p.PreferredFullName,
            p.DateOfBirth,
            p.Gender
        };
    }

    /// <summary>Admission-form sections (0 documents, 1 pupil, 2 contact): 1 once submitted.</summary>
    static int[] AdmissionStatuses(SchoolState s, string school, int pupil)
    {
        lock (s.Sync) return new[] { 0, 1, 2 }.Select(i => s.AdmissionSubmitted.Contains((school, pupil, i)) ? 1 : 0).ToArray();
    }

    static bool HasOutstanding(SchoolState s, string school, int pupil)
    {
        lock (s.Sync) return Derived.HasOutstanding(s, school, pupil);
    }

    /// <summary>Width and height from a base64 PNG header; 0 when absent.</summary>
    static (int, int) ImageSize(string base64)
    {
        if (string.IsNullOrEmpty(base64)) return (0, 0);
        var b = Convert.FromBase64String(base64);
        if (b.Length < 24) return (0, 0);
        return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
    }
}
