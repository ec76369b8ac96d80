// Stands in for the school's clubs, trips and wraparound-care services: lists per pupil, club detail (schedule,
// charges, instalments, letters), basket holds with expiry, waiting lists, session bookings and enrolment.
using System.Xml.Linq;

namespace SchoolServer;

public static class ClubEndpoints
{
    static readonly string[] TypeNames = { "", "Club", "Trip", "Wraparound Care" };

    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("/api/v1/mcas/clubsandtrips").RequireToken();

        api.MapGet("/Enrolled/{sid:int}/{type:int}", (int sid, int type, HttpContext ctx, SchoolState s) => List(ctx, s, sid, type, "Enrolled"));
        api.MapGet("/WaitingList/{sid:int}/{type:int}", (int sid, int type, HttpContext ctx, SchoolState s) => List(ctx, s, sid, type, "Waiting"));

        api.MapGet("/Available/{sid:int}/{type:int}", (int sid, int type, HttpContext ctx, SchoolState s) => PupilEndpoints.WithPupil(ctx, s, sid, p =>
        {
            var school = ctx.Caller().School;
            lock (s.Sync)
                return new { Table = Open(school, p).Where(k => k.Type == type && Derived.Place(s, school.ID, k.ID, sid)?.Status is null or "Hold").Select(k =>
                {
                    var free = Derived.FreePlaces(s, school.ID, k, sid);
                    var next = Next(school, k);
                    return new
                    {
                        ClubID = k.ID, ClubName = k.Name, k.Teacher, NextSession = next == null ? "" : next.Value.ToString("dddd dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture),
                        DayOfTheWeek = DaysText(k), StartTime = Dates.Iso(next ?? Dates.At(DateTime.Today, k.Start)),
                        Duration = k.Minutes > 0 ? $"{k.Minutes} minutes" : $"{(Dates.Resolve(k.EndDate) - Dates.Resolve(k.StartDate)).Days + 1} days", k.Cost,
                        SpacesAvailable = free == int.MaxValue ? "Unlimited" : free == 0 ? "Full" : free.ToString(), IsWaitingListEnabled = k.WaitingList,
                        VariablePriceMin = k.VariableMin, ChargeType = k.Price
                    };
                }).ToList() };
        }));

        api.MapGet("/GetClubDetail/{clubId:int}/{uid:int}/{sid:int}", (int clubId, int uid, int sid, bool? shouldDownloadAttachmentData, HttpContext ctx, SchoolState s) =>
            Auth.DenyOther(ctx, uid) ?? WithClub(ctx, s, sid, clubId, (school, p, k) =>
            {
                var place = Derived.Place(s, school.ID, k.ID, sid);
                var booked = Derived.Bookings(s, school.ID, k.ID, sid).ToList();
                return new
                {
                    ClubInformation = new[] { new
                    {
                        CollectionID = k.ID.ToString(), CollectionName = k.Name, CollectionDescription = k.Description, CollectionTypeName = TypeNames[k.Type],
                        StartDate = Dates.Iso(Dates.Resolve(k.StartDate)), EndDate = Dates.Iso(Dates.Resolve(k.EndDate)), YearGroupIDs = string.Join(",", k.YearGroups),
                        StaffID = school.Staff.FirstOrDefault(x => x.Name == k.Teacher)?.ID.ToString(), StaffName = k.Teacher, LocationID = k.Room,
                        DayOfWeek = DaysText(k), StartTime = Dates.Iso(Dates.At(Dates.Resolve(k.StartDate), k.Start)), SessionLength = k.Minutes, k.Price, k.Cost,
                        VariablePriceMin = k.VariableMin, MembershipLimit = k.Limit,
                        ReservedSpaces = Derived.Places(s, school.ID, k.ID).Count(x => x.Status == "Hold"),
                        StudentCount = Derived.Places(s, school.ID, k.ID).Count(x => x.Status == "Enrolled") + k.OtherPupils,
                        StudentIDs = place?.Status == "Enrolled" ? sid.ToString() : "", IsOfflinePaymentEnabled = k.Offline, NumberOfInstalments = k.Instalments.Count,
                        MCASBuyingOption = k.BuyingOption, AttachedProductID = k.ID.ToString(), k.ConsentRequired, k.ConsentMessage, IsWaitingListEnabled = k.WaitingList,
                        IsPartPay = k.PartPay, PriceOptionMin = k.MinPayment, ClubScheduleDays = k.Days,
                        ClubSchedule = Schedule(s, school, k, sid, Derived.Sessions(school, k).Where(d => k.Price != "RunningBalance" || d >= Dates.Monday(DateTime.Today) && d < Dates.Monday(DateTime.Today).AddDays(42)))
                    } },
                    ClubInstalments = k.Instalments.Select((d, i) => new { InstalmentNumber = i + 1, d.Amount, DueDate = d.Date == null ? null : Dates.Iso(Dates.Resolve(d.Date)) }),
                    ClubCharges = k.Charges.Select(x => new { ClubChargeID = x.ID, ClubID = k.ID, ChargeCode = x.Code, ChargeName = x.Name, x.Cost, IsDefault = x.Default, IsActive = true, InUse = true, IsForParents = true }),
                    ClubAttachmentList = k.Attachments.Select(f => new
                    {
                        ClubAttachmentID = f.ID, ClubID = k.ID, f.FileName, FileData = shouldDownloadAttachmentData == false ? null : Convert.ToBase64String(Dates.Pdf(f.FileName, f.Text))
                    }),
                    StudentClubPreferences = place?.Preferences == null ? Array.Empty<object>() : new object[] { Preferences(k, sid, place) },
                    StudentClubSchedule = Schedule(s, school, k, sid, booked.Where(x => !x.Held).Select(x => Dates.Resolve(x.Date)).Where(d => d >= DateTime.Today.AddDays(-28)).OrderBy(d => d))
                };
            }));

        api.MapGet("/CheckAndPlaceClubBasketReservation/{clubId:int}/{sid:int}/{uid:int}", (int clubId, int sid, int uid, HttpContext ctx, SchoolState s) =>
            Auth.DenyOther(ctx, uid) ?? WithClub(ctx, s, sid, clubId, (school, p, k) =>
            {
                if (Derived.Place(s, school.ID, k.ID, sid)?.Status == "Enrolled" || Derived.FreePlaces(s, school.ID, k, sid) < 1) return false;
                s.Seed.ClubPlaces.RemoveAll(x => x.SchoolID == school.ID && x.ClubID == k.ID && x.PupilID == sid && x.Status == "Hold");
                s.Seed.ClubPlaces.Add(new ClubPlace { ID = ++s.NextId, SchoolID = school.ID, ClubID = k.ID, PupilID = sid, ContactID = uid, Status = "Hold", Since = Dates.Iso(DateTime.Now), Expires = DateTime.Now.AddMinutes(HoldMinutes(s, school, k)) });
                return true;
            }));

        api.MapGet("/GetClubBasketReservation/{uid:int}", (int uid, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            lock (s.Sync)
                return Auth.DenyOther(ctx, uid) ?? Results.Json(new
                {
                    BasketReservations = s.Seed.ClubPlaces.Where(x => x.SchoolID == c.School.ID && x.ContactID == uid && x.Status == "Hold" && x.Expires > DateTime.Now).OrderByDescending(x => x.ID)
                        .Select(x => new { BasketClubReservationID = x.ID, x.ClubID, StudentID = x.PupilID, ExpiryDate = Dates.Iso(x.Expires.Value) }).ToList()
                });
        });

        api.MapGet("/RemoveClubBasketReservation/{id:int}", (int id, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            lock (s.Sync)
                return s.Seed.ClubPlaces.RemoveAll(x => x.ID == id && x.Status == "Hold" && x.SchoolID == c.School.ID && x.ContactID == c.Contact.ID) > 0 ? Results.Json(true) : Results.NotFound();
        });

        // Success returns the pupil's waiting list (Table); failure a message without Table.
        api.MapGet("/AddToClubWaitingList/{clubId:int}/{sid:int}/{uid:int}", (int clubId, int sid, int uid, HttpContext ctx, SchoolState s) =>
            Auth.DenyOther(ctx, uid) ?? WithClub(ctx, s, sid, clubId, (school, p, k) =>
            {
                if (!k.WaitingList || Derived.Place(s, school.ID, k.ID, sid)?.Status is "Enrolled" or "Waiting")
                    return Results.BadRequest(new { Message = $"{p.PreferredFullName} cannot join the waiting list for {k.Name}." });
                s.Seed.ClubPlaces.RemoveAll(x => x.SchoolID == school.ID && x.ClubID == k.ID && x.PupilID == sid);
                s.Seed.ClubPlaces.Add(new ClubPlace { ID = ++s.NextId, SchoolID = school.ID, ClubID = k.ID, PupilID = sid, ContactID = uid, Status = "Waiting", Since = Dates.Iso(DateTime.Now) });
                return new { Table = Rows(s, school, p, 0, "Waiting") };
            }));

        // Success body is plain "true" (not a JSON object), as the app expects.
        api.MapGet("/RemoveFromClubWaitingList/{clubId:int}/{sid:int}", (int clubId, int sid, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            lock (s.Sync)
                return PupilEndpoints.OwnPupil(c, s, sid) != null && s.Seed.ClubPlaces.RemoveAll(x => x.SchoolID == c.School.ID && x.ClubID == clubId && x.PupilID == sid && x.Status == "Waiting") > 0
                    ? Results.Json(true) : Results.NotFound(new { Message = "Not on the waiting list." });
        });

        // Body {ClubID, Preferences, RemovedPreferences}: XML lists of StudentClubSchedule ClubScheduleID/StudentID/ClubChargeID.
        api.MapPost("/SaveStudentClubSchedules", async (HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var b = await ctx.Body();
            static List<XElement> Xml(string text) { try { return string.IsNullOrWhiteSpace(text) ? new() : XElement.Parse(text).Elements().ToList(); } catch (System.Xml.XmlException) { return null; } }
            List<XElement> add = Xml(b.Get("Preferences")), remove = Xml(b.Get("RemovedPreferences"));
            var club = c.School.Clubs.FirstOrDefault(k => k.ID == b.GetInt("ClubID"));
            if (club == null || add == null || remove == null) return Results.BadRequest(new { Message = "Nothing to save." });
            lock (s.Sync)
            {
                var changes = new List<(ClubBooking Booking, bool Add)>();
                foreach (var (e, adding) in add.Select(e => (e, true)).Concat(remove.Select(e => (e, false))))
                {
                    var pupil = PupilEndpoints.OwnPupil(c, s, int.TryParse((string)e.Attribute("StudentID"), out var sid) ? sid : 0);
                    var date = SessionDate(c.School, club, int.TryParse((string)e.Attribute("ClubScheduleID"), out var id) ? id : 0);
                    var charge = int.TryParse((string)e.Attribute("ClubChargeID"), out var ch) && club.Charges.Any(x => x.ID == ch) ? ch : club.Charges.FirstOrDefault(x => x.Default)?.ID ?? 0;
                    var existing = pupil == null ? null : s.Seed.ClubBookings.FirstOrDefault(x => x.SchoolID == c.School.ID && x.ClubID == club.ID && x.PupilID == pupil.ID && Dates.Resolve(x.Date) == date);
                    if (pupil == null || date == null || date <= DateTime.Today || !Open(c.School, pupil).Contains(club) || (adding ? existing is { Held: false } || Free(s, c.School, club, date.Value, pupil.ID) < 1 : existing == null))
                        return Results.BadRequest(new { Message = $"The session on {(date == null ? "that day" : Dates.Uk(date.Value))} cannot be {(adding ? "booked" : "removed")}." });
                    changes.Add((existing ?? new ClubBooking { SchoolID = c.School.ID, ClubID = club.ID, PupilID = pupil.ID, Date = Dates.Iso(date.Value) }, adding));
                    changes[^1].Booking.ChargeID = adding ? charge : changes[^1].Booking.ChargeID;
                }
                foreach (var pupil in changes.Select(x => x.Booking.PupilID).Distinct())
                {
                    var f = Derived.ClubAccountFigures(s, c.School.ID, club, pupil);
                    var after = f.Paid - f.Cost - changes.Where(x => x.Booking.PupilID == pupil).Sum(x => (x.Add ? 1 : -1) * Derived.SessionCost(club, x.Booking.ChargeID));
                    if (after < 0 && s.Settings(c.School).GetValueOrDefault("MCASOnlinePaymentConfiguration_PreventNegativeBalance") == "True")
                        return Results.BadRequest(new { Message = $"Please top up the {club.Name} balance by at least {Derived.Money(-after)}." });
                }
                foreach (var (booking, adding) in changes)
                {
                    s.Seed.ClubBookings.Remove(booking);
                    (booking.Held, booking.Expires) = (false, null);
                    if (adding) s.Seed.ClubBookings.Add(booking);
                }
                return Results.Json(true);
            }
        });

        api.MapGet("/CheckAndEnrolStudents/{clubId:int}/{sid:int}/{uid:int}", (int clubId, int sid, int uid, HttpContext ctx, SchoolState s) =>
            Auth.DenyOther(ctx, uid) ?? WithClub(ctx, s, sid, clubId, (school, p, k) =>
            {
                var place = Derived.Place(s, school.ID, k.ID, sid);
                if (place?.Status == "Enrolled") return true;
                // Without sessions only where the balance may not go below zero (the app then enrols before any booking).
                if (!Derived.Bookings(s, school.ID, k.ID, sid).Any(x => !x.Held) && s.Settings(school).GetValueOrDefault("MCASOnlinePaymentConfiguration_PreventNegativeBalance") != "True") return false;
                s.Seed.ClubPlaces.RemoveAll(x => x.SchoolID == school.ID && x.ClubID == k.ID && x.PupilID == sid);
                s.Seed.ClubPlaces.Add(new ClubPlace { ID = ++s.NextId, SchoolID = school.ID, ClubID = k.ID, PupilID = sid, ContactID = uid, Status = "Enrolled", Since = Dates.Iso(DateTime.Now) });
                return true;
            }));

        // Body {StudentID, UserID, ClubScheduleIDs: "1,2"}: keeps those sessions for the pupil while the balance is topped up.
        api.MapPost("/WraparoundClubReservation", async (HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var b = await ctx.Body();
            var pupil = PupilEndpoints.OwnPupil(c, s, b.GetInt("StudentID") ?? 0);
            var ids = Auth.Ids(b.Get("ClubScheduleIDs"));
            if (pupil == null || b.GetInt("UserID") != c.Contact.ID || ids.Count == 0) return Results.BadRequest();
            lock (s.Sync)
            {
                var holds = new List<ClubBooking>();
                foreach (var id in ids)
                {
                    var club = c.School.Clubs.FirstOrDefault(k => k.ID == id / 1000 && k.Price == "RunningBalance");
                    var date = club == null ? null : SessionDate(c.School, club, id);
                    if (date == null || date <= DateTime.Today || Free(s, c.School, club, date.Value, pupil.ID) < 1
                        || Derived.Bookings(s, c.School.ID, club.ID, pupil.ID).Any(x => !x.Held && Dates.Resolve(x.Date) == date))
                        return Results.BadRequest(new { Message = "A session can no longer be reserved." });
                    holds.Add(new ClubBooking { SchoolID = c.School.ID, ClubID = club.ID, PupilID = pupil.ID, Date = Dates.Iso(date.Value), ChargeID = club.Charges.FirstOrDefault(x => x.Default)?.ID ?? 0, Held = true, Expires = DateTime.Now.AddMinutes(HoldMinutes(s, c.School, club)) });
                }
                s.Seed.ClubBookings.RemoveAll(x => x.Held && holds.Any(h => h.ClubID == x.ClubID && h.PupilID == x.PupilID && h.Date == x.Date));
                s.Seed.ClubBookings.AddRange(holds);
                return Results.Json(true);
            }
        });

        // Body {ClubID, StudentID, ModifiedBy, Preferences, Monday..Sunday}: days the pupil would attend, kept on the pupil's place.
        api.MapPost("/SaveStudentPreferences", async (HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var b = await ctx.Body();
            var sid = b.GetInt("StudentID") ?? 0;
            lock (s.Sync)
            {
                var place = PupilEndpoints.OwnPupil(c, s, sid) == null ? null : Derived.Place(s, c.School.ID, b.GetInt("ClubID") ?? 0, sid);
                if (place == null || place.Status == "Waiting") return Results.BadRequest(new { Message = "The pupil has no place on this club." });
                place.Preferences = Enum.GetNames<DayOfWeek>().ToDictionary(d => d, d => b.GetBool(d));
                return Results.Json(true);
            }
        });
    }

    static IResult WithClub(HttpContext ctx, SchoolState s, int sid, int clubId, Func<School, Pupil, Club, object> body) =>
        PupilEndpoints.WithItem(ctx, s, sid, (school, p) => Open(school, p).FirstOrDefault(k => k.ID == clubId), body);

    static IResult List(HttpContext ctx, SchoolState s, int sid, int type, string status) => PupilEndpoints.WithPupil(ctx, s, sid, p =>
    {
        lock (s.Sync) return new { Table = Rows(s, ctx.Caller().School, p, type, status) };
    });

    /// <summary>The pupil's clubs with a place of the status (type 0 = every type).</summary>
    static object Rows(SchoolState s, School school, Pupil p, int type, string status) => school.Clubs
        .Where(k => (type == 0 || k.Type == type) && Derived.Place(s, school.ID, k.ID, p.ID)?.Status == status && Dates.Resolve(k.EndDate) >= DateTime.Today.AddDays(-7)).Select(k =>
        {
            var next = Next(school, k) ?? Dates.At(Dates.Resolve(k.EndDate), k.Start);
            return new
            {
                ClubID = k.ID, ClubName = k.Name, k.Teacher, NextSession = Dates.Iso(next), SessionDate = Dates.Iso(next), StartTime = Dates.Iso(next), SessionLength = k.Minutes,
                k.Room, Cost = k.Price == "RunningBalance" ? Balance(s, school, k, p.ID) : k.Cost, ContactTeacher = school.Staff.FirstOrDefault(x => x.Name == k.Teacher)?.ID ?? 0, DayOfTheWeek = DaysText(k),
                StartDate = Dates.Iso(Dates.Resolve(k.StartDate)), EndDate = Dates.Iso(Dates.Resolve(k.EndDate)), k.Price, IsTrip = k.Type == 2,
                IsOutstandingDeposit = s.Seed.Orders.Any(o => o.SchoolID == school.ID && o.State == "Awaiting Payment" && o.Lines.Any(l => l.Kind == "Club" && l.ItemID == k.ID && l.PupilID == p.ID))
            };
        }).ToList();

    static string DaysText(Club k) => k.Days.Count > 0 ? string.Join(", ", k.Days) : Dates.Resolve(k.StartDate).DayOfWeek.ToString();

    static IEnumerable<Club> Open(School school, Pupil p) =>
        school.Clubs.Where(k => (k.YearGroups.Count == 0 || k.YearGroups.Contains(p.YearGroupID)) && Dates.Resolve(k.EndDate) >= DateTime.Today);

    static DateTime? Next(School school, Club k) =>
        Derived.Sessions(school, k).Select(d => Dates.At(d, k.Start)).Where(d => d >= DateTime.Now).Cast<DateTime?>().FirstOrDefault();

    static DateTime? SessionDate(School school, Club club, int id)
    {
        var date = Dates.Resolve(club.StartDate).AddDays(id - club.ID * 1000);
        return id / 1000 == club.ID && Derived.Sessions(school, club).Contains(date) ? date : null;
    }

    /// <summary>Places left on a running-balance session: the limit less other families and every booking or live hold that day.</summary>
    static int Free(SchoolState s, School school, Club club, DateTime date, int pupil) => club.Limit < 0 ? int.MaxValue
        : club.Limit - club.OtherPupils - s.Seed.ClubBookings.Count(x => x.SchoolID == school.ID && x.ClubID == club.ID && x.PupilID != pupil && Dates.Resolve(x.Date) == date && (!x.Held || x.Expires > DateTime.Now));

    static object Schedule(SchoolState s, School school, Club k, int sid, IEnumerable<DateTime> dates) => dates.Select(d =>
    {
        var booking = Derived.Bookings(s, school.ID, k.ID, sid).FirstOrDefault(x => !x.Held && Dates.Resolve(x.Date) == d);
        var charge = k.Charges.FirstOrDefault(x => x.ID == booking?.ChargeID) ?? k.Charges.FirstOrDefault(x => x.Default);
        var free = Free(s, school, k, d, sid) > 0;
        return new
        {
            WeekBeginning = Dates.Iso(Dates.Monday(d)), WeekBeginningString = $"w/c {Dates.Uk(Dates.Monday(d))}", DayOfTheWeek = d.DayOfWeek.ToString(), ClubScheduleID = Derived.SessionId(k, d),
            SessionDate = Dates.Iso(d), IsDayUnavailable = d <= DateTime.Today || !free && booking == null, IsClubAvailable = free, IsScheduled = booking != null,
            ChargeCode = charge?.Code, ChargeName = charge?.Name, ChargeCost = charge?.Cost ?? k.Cost, IsDayRemovable = booking != null && d > DateTime.Today
        };
    }).ToList();

    static object Preferences(Club k, int sid, ClubPlace place) => new
    {
        ClubID = k.ID.ToString(), StudentID = sid.ToString(), ModifiedBy = place.ContactID.ToString(), Preferences = string.Join(",", place.Preferences.Where(x => x.Value).Select(x => x.Key)),
        Monday = place.Preferences.GetValueOrDefault("Monday"), Tuesday = place.Preferences.GetValueOrDefault("Tuesday"), Wednesday = place.Preferences.GetValueOrDefault("Wednesday"),
        Thursday = place.Preferences.GetValueOrDefault("Thursday"), Friday = place.Preferences.GetValueOrDefault("Friday"),
        Saturday = place.Preferences.GetValueOrDefault("Saturday"), Sunday = place.Preferences.GetValueOrDefault("Sunday")
    };

    /// <summary>A running-balance club's balance for the pupil (the enrolled list shows it in Cost).</summary>
    static decimal Balance(SchoolState s, School school, Club k, int pupil)
    {
        var f = Derived.ClubAccountFigures(s, school.ID, k, pupil);
        return f.Paid - f.Cost;
    }

    static int HoldMinutes(SchoolState s, School school, Club k) =>
        int.TryParse(s.Settings(school).GetValueOrDefault(k.Type == 2 ? "MCASTripsBasketReservationDuration" : "MCASClubBasketReservationDuration"), out var m) ? m : 15;
}
