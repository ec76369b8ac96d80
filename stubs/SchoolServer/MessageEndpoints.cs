// Stands in for the school's messaging and announcement services: conversations with teachers and the school office,
// read flags, deletes, attachments, staff lists and announcements per parent contact.
using System.Text.Json;

namespace SchoolServer;

public static class MessageEndpoints
{
    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("/api/v1").RequireToken();

        // TeacherID 0 = the school office.
        api.MapGet("/mcas/user/teachers/{uid:int}", (int uid, HttpContext ctx, SchoolState s) => Auth.DenyOther(ctx, uid) ?? Results.Json(new
        {
            Table = new[] { new { TeacherID = 0, TeacherName = ctx.Caller().School.SchoolName } }
                .Concat(Derived.TeachersOf(s, ctx.Caller()).Select(t => new { TeacherID = t.ID, TeacherName = t.Name }))
        }));

        // One conversation per correspondent (RecipientId -1 = school office); Mode 0 received, 1 sent.
        api.MapGet("/person/{uid:int}/conversations/{flag}", (int uid, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            if (uid != c.Contact.ID) return Auth.Unauthorized();
            lock (s.Sync)
            {
                var mine = Mine(s, c).ToList();
                return Results.Json(new
                {
                    Conversations = mine.GroupBy(m => m.SenderID == uid ? m.RecipientID : m.SenderID).Select(g =>
                    {
                        var name = PartyName(s, c.School, g.Key);
                        var messages = g.OrderBy(m => m.Date).Select(m => new
                        {
                            MessageId = m.ID, m.Message, m.Subject, IsRead = m.SenderID == uid || m.IsRead, MessageDate = m.Date,
                            Mode = m.SenderID == uid ? 1 : 0, RecipientName = name, m.StudentID
                        }).ToList();
                        return new { RecipientId = g.Key == 0 ? -1 : g.Key, RecipientName = name, UnreadCount = messages.Count(m => !m.IsRead), Messages = messages };
                    }).OrderByDescending(x => x.Messages.Last().MessageDate).ToList(),
                    MessageAttachments = mine.SelectMany(m => m.Attachments.Select(a => new { MessageID = m.ID, a.FileName, AttachmentID = a.ID })).ToList()
                });
            }
        });

        api.MapPost("/person/{uid:int}/conversations/{ids}/{flag}", (int uid, string ids, HttpContext ctx, SchoolState s) =>
            Auth.DenyOther(ctx, uid) ?? MarkRead(s, ctx.Caller(), Auth.Ids(ids), true));

        api.MapPost("/mcas/user/updateMessageStatus", async (HttpContext ctx, SchoolState s) =>
        {
            var b = await ctx.Body();
            return MarkRead(s, ctx.Caller(), Auth.Ids(b.Get("selectedIDs")), b.GetInt("markAsRead") != 0);
        });

        api.MapPost("/mcas/user/deleteMessages", async (HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var ids = Auth.Ids((await ctx.Body()).Get("selectedIDs"));
            lock (s.Sync)
            {
                var gone = Mine(s, c).Where(m => ids.Contains(m.ID)).ToList();
                s.Messages.RemoveAll(gone.Contains);
                return gone.Count > 0 ? Results.Json(true) : Results.NotFound(new { Message = "No such messages." });
            }
        });

        // Chat reply: RecipientIDs is a list of comma-separated staff ids; one message per teacher.
        api.MapPost("/person/{uid:int}/messages", async (int uid, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var b = await ctx.Body();
            var to = b.Child("RecipientIDs");
            var ids = to.ValueKind == JsonValueKind.Array ? to.EnumerateArray().SelectMany(x => Auth.Ids(x.Text())).Distinct().ToList() : Auth.Ids(to.Text());
            var teachers = Derived.TeachersOf(s, c).Select(t => t.ID).ToList();
            var studentId = b.GetInt("StudentID") ?? 0;
            string body = b.Get("Body"), subject = b.Get("Subject");
            if (uid != c.Contact.ID || b.GetInt("SenderID") != uid || ids.Count == 0 || ids.Any(i => !teachers.Contains(i))
                || (studentId != 0 && PupilEndpoints.OwnPupil(c, s, studentId) == null) || string.IsNullOrWhiteSpace(body) || body.Length > 8000)
                return Results.BadRequest(new { Message = "The message could not be sent." });
            lock (s.Sync)
                foreach (var id in ids)
                    s.Messages.Add(new SchoolMessage
                    {
                        ID = ++s.NextId, SchoolID = c.School.ID, SenderID = uid, Sender = c.Contact.FullName, RecipientID = id, StudentID = studentId,
                        Subject = string.IsNullOrWhiteSpace(subject) ? body.Substring(0, Math.Min(15, body.Length)) : subject, Message = body, Date = Dates.Iso(DateTime.Now)
                    });
            return Results.Json(true);
        });

        api.MapGet("/person/{uid:int}/messages/{mid:int}/attachments/{aid:int}", (int uid, int mid, int aid, HttpContext ctx, SchoolState s) =>
        {
            if (uid != ctx.Caller().Contact.ID) return Auth.Unauthorized();
            lock (s.Sync)
            {
                var file = Mine(s, ctx.Caller()).Where(m => mid == 0 || m.ID == mid).SelectMany(m => m.Attachments).FirstOrDefault(a => a.ID == aid);
                return File(file);
            }
        });

        // Body: the pupil id as a JSON string; announcements for that pupil's year group (all the contact's pupils when absent).
        api.MapPost("/mcas/announcements/get/{uid:int}", async (int uid, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            if (uid != c.Contact.ID) return Auth.Unauthorized();
            var sid = (await ctx.Body()).Text();
            var pupils = string.IsNullOrEmpty(sid) ? s.PupilsOf(c.Contact).ToList() : new[] { PupilEndpoints.OwnPupil(c, s, int.TryParse(sid, out var id) ? id : 0) }.Where(p => p != null).ToList();
            if (pupils.Count == 0) return Results.NotFound();
            lock (s.Sync)
            {
                var list = Visible(c, pupils).OrderByDescending(a => Dates.When(a.Date)).ToList();
                return Results.Json(new
                {
                    Table = list.Select(a => new
                    {
                        AnnouncementID = a.ID, a.Title, Date = Dates.Iso(Dates.When(a.Date)), From = c.School.SchoolName, a.Message, IsRead = a.ReadBy.Contains(uid),
                        EventDate = a.EventDate == null ? null : Dates.Iso(Dates.When(a.EventDate)), AnnouncementType = a.Type ?? "News"
                    }).ToList(),
                    Table1 = list.SelectMany(a => a.Attachments.Select(f => new
                    {
                        AnnouncementID = a.ID, AnnouncementAttachmentID = f.ID, f.FileName, AttachmentsType = Path.GetExtension(f.FileName).TrimStart('.').ToUpperInvariant()
                    })).ToList()
                });
            }
        });

        // Opening an attachment marks its announcement read.
        api.MapPost("/mcas/announcements/getFile", async (HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var id = (await ctx.Body()).GetInt("ID");
            lock (s.Sync)
            {
                var a = Visible(c, s.PupilsOf(c.Contact).ToList()).FirstOrDefault(x => x.Attachments.Any(f => f.ID == id));
                if (a != null && !a.ReadBy.Contains(c.Contact.ID)) a.ReadBy.Add(c.Contact.ID);
                return File(a?.Attachments.First(f => f.ID == id));
            }
        });

        // Body: the announcement ids as a JSON string "1,2".
        api.MapDelete("/mcas/announcements/remove/{uid:int}", async (int uid, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            if (uid != c.Contact.ID) return Auth.Unauthorized();
            var ids = Auth.Ids((await ctx.Body()).Text());
            lock (s.Sync)
            {
                var found = c.School.Announcements.Where(a => ids.Contains(a.ID) && !a.RemovedBy.Contains(uid)).ToList();
                found.ForEach(a => a.RemovedBy.Add(uid));
                return found.Count > 0 ? Results.Json(true) : Results.NotFound();
            }
        });
    }

    static IEnumerable<SchoolMessage> Mine(SchoolState s, Caller c) =>
        s.Messages.Where(m => m.SchoolID == c.School.ID && (m.SenderID == c.Contact.ID || m.RecipientID == c.Contact.ID));

    static IResult MarkRead(SchoolState s, Caller c, List<int> ids, bool read)
    {
        lock (s.Sync)
        {
            var found = Mine(s, c).Where(m => ids.Contains(m.ID) && m.RecipientID == c.Contact.ID).ToList();
            found.ForEach(m => m.IsRead = read);
            return found.Count > 0 ? Results.Json(true) : Results.NotFound(new { Message = "No such messages." });
        }
    }

    static IEnumerable<Announcement> Visible(Caller c, List<Pupil> pupils) =>
        c.School.Announcements.Where(a => !a.RemovedBy.Contains(c.Contact.ID) && Dates.When(a.Date) <= DateTime.Now
            && (a.YearGroups.Count == 0 || pupils.Any(p => a.YearGroups.Contains(p.YearGroupID))));

    static IResult File(FileItem f) => f == null ? Results.NotFound() : SchoolServerHost.JsonString(Convert.ToBase64String(Dates.Pdf(f.FileName, f.Text)));

    /// <summary>0 = the school office, else a member of staff or a parent contact.</summary>
    public static string PartyName(SchoolState s, School school, int id) =>
        id == 0 ? school.SchoolName : school.Staff.FirstOrDefault(x => x.ID == id)?.Name ?? s.Contact(school.ID, id)?.FullName;
}
