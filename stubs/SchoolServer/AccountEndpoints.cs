// Stands in for the school services behind the app's start and account screens: terms/privacy pages, menu pages,
// password change, messages to the school and option forms.
using System.Net;
using System.Security.Cryptography;

namespace SchoolServer;

public static class AccountEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/proxy/config/{name}", (string name, SchoolState s) =>
            s.Seed.Content.TryGetValue(name, out var html) ? Results.Text(html, "text/html") : Results.NotFound());

        var api = app.MapGroup("/api/v1").RequireToken();

        api.MapGet("/mcas/pages", (HttpContext ctx, SchoolState s) =>
        {
            var school = ctx.Caller().School;
            return Results.Json(s.Seed.Pages.Select(p => new
            {
                p.Name, p.Title, p.SubTitle,
                Enabled = !school.DisabledPages.Contains(p.Name) && (p.Name != "Options" || school.Options.Count > 0),
                p.SortOrder, Url = "", p.Icon, p.IsSideMenu, p.IsUserMenu, p.IsFooterMenu
            }));
        });

        // 0 = changed, 1 = current password wrong, 2 = new password refused. Changes the whole login (every contact in the token's scope).
        api.MapPost("/mcas/user/saveUserAccountSettings", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var b = await ctx.Body();
            string current = b.Get("currentPassword"), next = b.Get("newPassword");
            if (current == null || SchoolState.HashPassword(current) != caller.Contact.PasswordHash?.ToLowerInvariant()) return Results.Json(1);
            if (string.IsNullOrEmpty(next) || next.Length < 8 || next == current) return Results.Json(2);
            lock (s.Sync)
                foreach (var (schoolId, contactId) in caller.Token.Scope)
                    s.Contact(schoolId, contactId).PasswordHash = SchoolState.HashPassword(next);
            return Results.Json(0);
        });

        api.MapGet("/mcas/user/findMessages/{userId:int}/{folder}", (int userId, string folder, HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            if (userId != caller.Contact.ID) return Auth.Unauthorized();
            var sent = string.Equals(folder, "Sent", StringComparison.OrdinalIgnoreCase);
            if (!sent && !string.Equals(folder, "Received", StringComparison.OrdinalIgnoreCase)) return Results.NotFound();
            lock (s.Sync)
                return Results.Json(new
                {
                    Table = s.Messages.Where(m => m.SchoolID == caller.School.ID && (sent ? m.SenderID == userId : m.RecipientID == userId))
                        .OrderByDescending(m => m.Date)
                        .Select(m => new
                        {
                            MessageID = m.ID, m.Date, IsSchoolMessage = m.SenderID == 0 || m.RecipientID == 0,
                            // The Sent folder names the recipient here: the app shows Sender as "To:".
                            Sender = MessageEndpoints.PartyName(s, caller.School, sent ? m.RecipientID : m.SenderID),
                            Recipient = MessageEndpoints.PartyName(s, caller.School, m.RecipientID),
                            m.RecipientID, m.SenderID, m.Message, m.Subject, m.IsRead
                        }).ToList()
                });
        });

        api.MapPost("/mcas/user/sendMessage", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var b = await ctx.Body();
            string subject = b.Get("messageSubject"), body = b.Get("messageBody");
            var to = b.GetInt("recipientID") ?? -1;
            if (b.GetInt("senderID") != caller.Contact.ID || (to != 0 && !Derived.TeachersOf(s, caller).Any(t => t.ID == to)) || string.IsNullOrWhiteSpace(subject)
                || subject.Length > 250 || string.IsNullOrWhiteSpace(body) || body.Length > 8000)
                return Results.BadRequest(new { Message = "The message could not be sent." });
            lock (s.Sync)
                s.Messages.Add(new SchoolMessage
                {
                    ID = ++s.NextId, SchoolID = caller.School.ID, SenderID = caller.Contact.ID, Sender = caller.Contact.FullName,
                    RecipientID = to, Subject = subject, Message = body, Date = Dates.Iso(DateTime.Now), IsRead = to == 0
                });
            return Results.Json(true);
        });

        api.MapGet("/options/activesetupsmcas/{studentId:int}", (int studentId, HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var pupil = PupilEndpoints.OwnPupil(caller, s, studentId);
            if (pupil == null) return Results.NotFound();
            return Results.Json(caller.School.Options.Where(o => o.YearGroups.Count == 0 || o.YearGroups.Contains(pupil.YearGroupID)).Select(o =>
            {
                var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                s.OptionSessions[key] = new OptionSession { Key = key, SchoolId = caller.School.ID, ContactId = caller.Contact.ID, StudentId = studentId, SetupID = o.SetupID };
                return new
                {
                    o.SetupID, o.FormID, o.Name,
                    TimeFrame = $"{Dates.Uk(Dates.Resolve(o.Opens))} - {Dates.Uk(Dates.Resolve(o.Closes))}",
                    Status = OptionStatus(s, o, studentId),
                    MCASViewOnly = o.ViewOnly.ToString(),
                    Link = $"{ctx.OwnAddress()}/schools/{caller.School.ID}/options/form/{key}"
                };
            }).ToList());
        });

        // The option form opened in the app's web view; the link's key stands for the signed-in parent and pupil.
        app.MapMethods("/options/form/{key}", new[] { "GET", "POST" }, async (string key, HttpContext ctx, SchoolState s) =>
        {
            if (!s.OptionSessions.TryGetValue(key, out var session)) return Results.NotFound();
            var school = s.School(session.SchoolId);
            var option = school.Options.First(o => o.SetupID == session.SetupID);
            var open = OptionStatus(s, option, session.StudentId) != "Closed" && !option.ViewOnly;
            string note = "";
            if (HttpMethods.IsPost(ctx.Request.Method) && ctx.Request.HasFormContentType)
            {
                var choice = (await ctx.Request.ReadFormAsync())["choice"].ToString();
                if (!open || !option.Choices.Contains(choice)) note = "<p>Your choice could not be saved.</p>";
                else { lock (s.Sync) s.OptionChoices[(option.SetupID, session.StudentId)] = choice; note = "<p>Thank you, your choice has been saved.</p>"; }
            }
            s.OptionChoices.TryGetValue((option.SetupID, session.StudentId), out var chosen);
            var pupil = s.Pupil(session.SchoolId, session.StudentId);
            var items = string.Concat(option.Choices.Select(c =>
                $"<p><label><input type=\"radio\" name=\"choice\" value=\"{WebUtility.HtmlEncode(c)}\"{(c == chosen ? " checked" : "")}{(open ? "" : " disabled")}> {WebUtility.HtmlEncode(c)}</label></p>"));
            return Results.Content($"<html><body><h2>{WebUtility.HtmlEncode(option.Name)}</h2><p>{WebUtility.HtmlEncode(pupil.PreferredFullName)}</p>{note}" +
                $"<form method=\"post\">{items}{(open ? "<button type=\"submit\">Save</button>" : "")}</form></body></html>", "text/html");
        });
    }

    static string OptionStatus(SchoolState s, Option o, int studentId)
    {
        if (DateTime.Today > Dates.Resolve(o.Closes) || DateTime.Today < Dates.Resolve(o.Opens)) return "Closed";
        lock (s.Sync) return s.OptionChoices.ContainsKey((o.SetupID, studentId)) ? "Submitted" : "Not Started";
    }
}
