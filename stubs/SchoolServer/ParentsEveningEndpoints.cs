// Stands in for the school's parents' evening services: evenings per pupil, the pupil's teachers and time slots,
// booking and cancelling up to the booking deadline, and automatic booking proposals from an arrival time.
using System.Globalization;
using System.Text.Json;

namespace SchoolServer;

public static class ParentsEveningEndpoints
{
    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("/api/v1/parentsevening/mcas").RequireToken();

        api.MapGet("/findParentsEvenings/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => PupilEndpoints.WithPupil(ctx, s, sid, p => new
        {
            Table = Evenings(ctx.Caller().School, p).OrderByDescending(e => Dates.Resolve(e.Date)).Select(e => new
            {
                ParentsEveningID = e.ID, e.EventID, EventName = e.Name, EventDescription = e.Description, StartDate = Dates.Iso(Start(e)), EndDate = Dates.Iso(Dates.At(Dates.Resolve(e.Date), e.End)),
                BookingDeadline = Dates.Iso(Dates.When(e.Deadline)), IsViewOnly = e.ViewOnly, e.Colour, LocationFreeText = e.Location, InterviewLength = e.SlotMinutes,
                IsActive = true, EventTypeName = "Parents Evening", DateString = Dates.Resolve(e.Date).ToString("dddd dd MMMM yyyy", CultureInfo.InvariantCulture)
            }).ToList()
        }));

        // Table: the pupil's teachers (IsOutstanding = not booked yet); Table1: the pupil's appointments; Table2: the evening.
        api.MapGet("/findAppointments/{pe:int}/{sid:int}/{uid:int}", (int pe, int sid, int uid, HttpContext ctx, SchoolState s) => Auth.DenyOther(ctx, uid) ?? WithEvening(ctx, s, pe, sid, (school, p, e) =>
        {
            var booked = Booked(s, school, e).Where(b => b.PupilID == sid).ToList();
            return new
            {
                Table = Derived.TeachersOf(school, p).Select(t => new
                {
                    EmployeeID = t.Staff.ID.ToString(), EmployeeName = t.Staff.Name, SubjectDescription = string.Join(", ", t.Subjects), MultipleSubjects = string.Join(", ", t.Subjects),
                    CollectionID = Derived.SubjectId(s, school, t.Subjects[0]).ToString(), Description = $"{p.PreferredFullName} - {string.Join(", ", t.Subjects)}",
                    IsOutstanding = !booked.Any(b => b.StaffID == t.Staff.ID), Note = (string)null,
                    ShortName = string.Concat(t.Staff.Name.Split(' ').Skip(1).Select(w => w[0]))
                }).ToList(),
                Table1 = booked.OrderBy(b => Dates.When(b.Time)).Select(b => new
                {
                    ParentsEveningAppointmentID = b.ID, AppointmentDate = Dates.Iso(Dates.When(b.Time)), EmployeeID = b.StaffID, EmployeeName = school.Staff.FirstOrDefault(x => x.ID == b.StaffID)?.Name,
                    b.Description, AppointmentLocationID = 0, e.Location, Note = (string)null
                }).ToList(),
                Table2 = new[] { new { ParentsEveningID = e.ID.ToString() } }
            };
        }));

        // The app sends the signed-in contact as the last segment.
        api.MapGet("/findTimeSlots/{pe:int}/{emp:int}/{uid:int}", (int pe, int emp, int uid, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var e = c.School.ParentsEvenings.FirstOrDefault(x => x.ID == pe && s.PupilsOf(c.Contact).Any(p => Evenings(c.School, p).Contains(x)));
            if (Auth.DenyOther(ctx, uid) is { } denied) return denied;
            if (e == null || !c.School.Staff.Any(x => x.ID == emp)) return Results.NotFound();
            lock (s.Sync)
                return Results.Json(new { Table = Slots(e).Select(t => new
                {
                    AppointmentDate = Dates.Iso(t), EmployeeID = emp, IsAvailable = Free(s, c.School, e, emp, uid, t), IsBooked = Booked(s, c.School, e).Any(b => b.StaffID == emp && Dates.When(b.Time) == t),
                    Description = $"{t:HH:mm} - {t.AddMinutes(e.SlotMinutes):HH:mm}"
                }).ToList() });
        });

        // Body {parentsEveningID, employeeID, appointmentDate, description, contactID, studentID, subjectID}; replies true/false.
        api.MapPost("/bookTimeSlot", async (HttpContext ctx, SchoolState s) => Results.Json(Book(s, ctx.Caller(), await ctx.Body())));

        api.MapPost("/autoBookSaveTimeSlots", async (HttpContext ctx, SchoolState s) =>
        {
            var b = await ctx.Body();
            var results = b.ValueKind == JsonValueKind.Array ? b.EnumerateArray().Select(x => Book(s, ctx.Caller(), x)).ToList() : new();
            return results.Count > 0 && results.All(r => r) ? Results.Json(true) : Results.BadRequest(new { Message = $"{results.Count(r => !r)} appointment(s) could not be booked." });
        });

        api.MapPost("/deleteTimeSlot", async (HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var id = (await ctx.Body()).GetInt("parentsEveningAppointmentID");
            lock (s.Sync)
            {
                var booking = s.Seed.EveningBookings.FirstOrDefault(x => x.ID == id && x.SchoolID == c.School.ID && c.Contact.Pupils.Contains(x.PupilID));
                var e = c.School.ParentsEvenings.FirstOrDefault(x => x.ID == booking?.EveningID);
                if (booking == null || e.ViewOnly || Dates.When(e.Deadline) < DateTime.Now) return Results.Json(false);
                s.Seed.EveningBookings.Remove(booking);
                return Results.Json(true);
            }
        });

        // Proposals: from the arrival time ("HH_mm"), the earliest free slot with each teacher not yet booked, one after another.
        api.MapGet("/autoBookFindSlots/{pe:int}/{sid:int}/{uid:int}/{time}", (int pe, int sid, int uid, string time, HttpContext ctx, SchoolState s) =>
            Auth.DenyOther(ctx, uid) ?? WithEvening(ctx, s, pe, sid, (school, p, e) =>
            {
                if (!DateTime.TryParse(time.Replace('_', ':'), CultureInfo.InvariantCulture, DateTimeStyles.None, out var arrival)) return Results.BadRequest();
                var cursor = Dates.Resolve(e.Date) + arrival.TimeOfDay;
                var booked = Booked(s, school, e).Where(b => b.PupilID == sid).Select(b => b.StaffID).ToList();
                return Derived.TeachersOf(school, p).Where(t => !booked.Contains(t.Staff.ID)).OrderBy(t => t.Staff.Name).Select(t =>
                {
                    var slot = Slots(e).Where(x => x >= cursor && Free(s, school, e, t.Staff.ID, uid, x)).Cast<DateTime?>().FirstOrDefault();
                    if (slot != null) cursor = slot.Value.AddMinutes(e.SlotMinutes);
                    return new
                    {
                        AppointmentDate = Dates.Iso(slot ?? Start(e)), EmployeeID = t.Staff.ID, EmployeeName = t.Staff.Name, SubjectID = Derived.SubjectId(s, school, t.Subjects[0]),
                        SubjectName = string.Join(", ", t.Subjects), Description = $"{p.PreferredFullName} - {string.Join(", ", t.Subjects)}", IsAvailable = slot != null
                    };
                }).ToList();
            }));
    }

    static IEnumerable<ParentsEvening> Evenings(School school, Pupil p) => school.ParentsEvenings.Where(e => e.YearGroups.Count == 0 || e.YearGroups.Contains(p.YearGroupID));

    static DateTime Start(ParentsEvening e) => Dates.At(Dates.Resolve(e.Date), e.Start);

    static IEnumerable<DateTime> Slots(ParentsEvening e)
    {
        var end = Dates.At(Dates.Resolve(e.Date), e.End);
        for (var t = Start(e); t.AddMinutes(e.SlotMinutes) <= end; t = t.AddMinutes(e.SlotMinutes)) yield return t;
    }

    static IEnumerable<EveningBooking> Booked(SchoolState s, School school, ParentsEvening e) => s.Seed.EveningBookings.Where(b => b.SchoolID == school.ID && b.EveningID == e.ID);

    /// <summary>Bookable: before the deadline, not taken by anyone, and the contact has no other appointment then.</summary>
    static bool Free(SchoolState s, School school, ParentsEvening e, int staff, int contact, DateTime t)
    {
        var name = school.Staff.FirstOrDefault(x => x.ID == staff)?.Name ?? "";
        return !e.ViewOnly && Dates.When(e.Deadline) >= DateTime.Now && !(e.Taken.GetValueOrDefault(name)?.Contains(t.ToString("HH:mm")) ?? false)
            && !Booked(s, school, e).Any(b => Dates.When(b.Time) == t && (b.StaffID == staff || b.ContactID == contact));
    }

    static bool Book(SchoolState s, Caller c, JsonElement b)
    {
        var pupil = PupilEndpoints.OwnPupil(c, s, b.GetInt("studentID") ?? 0);
        var e = pupil == null ? null : Evenings(c.School, pupil).FirstOrDefault(x => x.ID == b.GetInt("parentsEveningID"));
        var staff = b.GetInt("employeeID") ?? 0;
        var teacher = pupil == null ? default : Derived.TeachersOf(c.School, pupil).FirstOrDefault(t => t.Staff.ID == staff);
        if (e == null || teacher.Staff == null || b.GetInt("contactID") != c.Contact.ID || !DateTime.TryParse(b.Get("appointmentDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
            || !Slots(e).Contains(t)) return false;
        lock (s.Sync)
        {
            if (!Free(s, c.School, e, staff, c.Contact.ID, t) || Booked(s, c.School, e).Any(x => x.PupilID == pupil.ID && x.StaffID == staff)) return false;
            s.Seed.EveningBookings.Add(new EveningBooking
            {
                ID = ++s.NextId, SchoolID = c.School.ID, EveningID = e.ID, StaffID = staff, Time = Dates.Iso(t), ContactID = c.Contact.ID, PupilID = pupil.ID,
                SubjectID = b.GetInt("subjectID") ?? Derived.SubjectId(s, c.School, teacher.Subjects[0]), Description = b.Get("description") ?? $"{pupil.PreferredFullName} - {string.Join(", ", teacher.Subjects)}"
            });
            return true;
        }
    }

    static IResult WithEvening(HttpContext ctx, SchoolState s, int pe, int sid, Func<School, Pupil, ParentsEvening, object> body) =>
        PupilEndpoints.WithItem(ctx, s, sid, (school, p) => Evenings(school, p).FirstOrDefault(x => x.ID == pe), body);
}
