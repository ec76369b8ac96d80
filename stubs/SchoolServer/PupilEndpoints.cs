// Stands in for the school services behind the app's pupil-information screens: years, attendance, behaviour,
// homework, exams, reports, on report, timetable, calendar, documents and consents.
using System.Globalization;
using System.Text.Json;

namespace SchoolServer;

public static class PupilEndpoints
{
    record Session(DateTime Date, string Name, string Mark);

    // Mark code -> (category, sign): P present, L late, A authorised, U unauthorised, ? not taken.
    static (string Category, string Sign) Meaning(string mark) => mark switch
    {
        "/" or "\\" or "B" or "P" or "V" => ("Present", "P"),
        "L" => ("Late", "L"),
        "I" or "M" or "C" or "E" or "R" or "H" or "S" => ("AuthorisedAbsent", "A"),
        "O" or "G" or "U" or "N" => ("UnauthorisedAbsent", "U"),
        _ => ("NotTaken", "?")
    };

    public static Pupil OwnPupil(Caller caller, SchoolState s, int id) =>
        caller.Contact.Pupils.Contains(id) ? s.Pupil(caller.School.ID, id) : null;

    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("/api/v1").RequireToken();

        api.MapGet("/timetable/mcas/years/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var current = Dates.AcademicYear(DateTime.Today);
            return new { Table = new[] { current, current - 1 }.Select(y => new
            {
                YearID = y, YearName = $"{y}/{y + 1}", YearStartDate = Dates.Iso(Dates.YearStart(y)),
                YearEndDate = Dates.Iso(Dates.YearStart(y + 1).AddDays(-1)), IsCurrentYear = y == current
            }) };
        }));

        api.MapGet("/attendance/mcas/details/{sid:int}/{yid:int}/{filter}", (int sid, int yid, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var colours = AttendanceColours(s, ctx.Caller().School);
            var sessions = Sessions(ctx.Caller().School, p, yid).ToList();
            int Count(string category) => sessions.Count(x => Meaning(x.Mark).Category == category);
            object Legend(string key, string name) => new { Colour = colours[key].Colour, MarkMeaningName = name };
            return new
            {
                Table1 = sessions.Select(x => new
                {
                    AttendanceDate = Dates.Iso(Dates.At(x.Date, x.Name == "AM" ? "09:00" : "13:30")), Session = x.Name, Mark = x.Mark,
                    MarkSign = Meaning(x.Mark).Sign, Colour = colours[Meaning(x.Mark).Category].Colour, TextColour = "FFFFFF"
                }),
                Table3 = new[]
                {
                    Legend("NotTaken", colours["NotTaken"].Label), Legend("AuthorisedAbsent", colours["AuthorisedAbsent"].Label),
                    Legend("Late", colours["Late"].Label), Legend("UnauthorisedAbsent", colours["UnauthorisedAbsent"].Label),
                    new { Colour = "FFFFFF", MarkMeaningName = "No Register" }, Legend("Present", colours["Present"].Label),
                    Legend("AuthorisedAbsent", "Absent")
                },
                Table5 = new[]
                {
                    new
                    {
                        StudentID = p.ID, TotalMarks = sessions.Count.ToString(),
                        PresentMarks = Count("Present").ToString(), PresentColour = colours["Present"].Colour, PresentMarkMeaningName = colours["Present"].Label, PresentMarkMeaning = "/ \\",
                        AbsentMarks = Count("AuthorisedAbsent").ToString(), AbsentColour = colours["AuthorisedAbsent"].Colour, AbsentMarkMeaningName = colours["AuthorisedAbsent"].Label, AbsentMarkMeaning = "I M C",
                        UAbsentMarks = Count("UnauthorisedAbsent").ToString(), UAbsentColour = colours["UnauthorisedAbsent"].Colour, UAbsentMarkMeaningName = colours["UnauthorisedAbsent"].Label, UAbsentMarkMeaning = "O G U",
                        LateMarks = Count("Late").ToString(), LateColour = colours["Late"].Colour, LateMarkMeaningName = colours["Late"].Label, LateMarkMeaning = "L",
                        NotTakenMarks = Count("NotTaken").ToString(), NotTakenColour = colours["NotTaken"].Colour, NotTakenMarkMeaningName = colours["NotTaken"].Label, NotTakenMarkMeaning = "-"
                    }
                }
            };
        }));

        api.MapGet("/attendance/mcas/tableRawData/{sid:int}/{y:int}/{m:int}/{d:int}/{filter}", (int sid, int y, int m, int d, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var day = new DateTime(y, m, d);
            var colours = AttendanceColours(s, ctx.Caller().School);
            var sessions = Sessions(ctx.Caller().School, p, Dates.AcademicYear(day)).Where(x => x.Date == day).ToList();
            var lessons = sessions.Count == 0 ? new List<object>() : p.Records.Timetable.Where(l => l.Day == (int)day.DayOfWeek).OrderBy(l => l.Start).Select(l =>
            {
                var mark = sessions.FirstOrDefault(x => x.Name == (TimeSpan.Parse(l.Start) < new TimeSpan(12, 0, 0) ? "AM" : "PM"))?.Mark ?? "-";
                var (category, sign) = Meaning(mark);
                var start = Dates.At(day, l.Start);
                return (object)new
                {
                    SubjectID = p.Records.Timetable.Select(x => x.Subject).Distinct().ToList().IndexOf(l.Subject) + 1, SubjectName = l.Subject, SubjectColour = l.Colour, Mark = mark, MarkMeaning = colours[category].Label,
                    AttendanceDate = Dates.Iso(start), PeriodName = l.Period, MarkSign = sign, TextColour = colours[category].Colour,
                    AttendanceMonth = day.Month, AttendanceYear = day.Year, Minute = (int)(Dates.At(day, l.End) - start).TotalMinutes
                };
            }).ToList();
            // A day without lessons is answered with an error, which the app shows as no attendance for the day.
            return lessons.Count == 0 ? new { error = "No attendance found for this day." } : (object)new { Table = lessons };
        }));

        api.MapGet("/eventRecords/mcas/eventsTableConfiguration", (SchoolState s) => Results.Json(s.Seed.BehaviourFields.OrderBy(f => f.PositionFromTop)));

        api.MapGet("/eventRecords/mcas/chronologicalEventDetails/{sid:int}/{yid:int}/{size:int}/{page:int}", (int sid, int yid, int size, int page, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var events = Events(p, yid).ToList();
            var texts = EventTexts(s, ctx.Caller().School);
            return new
            {
                TotalRecordCount = events.Count,
                StudentEventsList = events.Skip(Math.Max(0, page - 1) * Math.Max(1, size)).Take(Math.Max(1, size)).Select(x => new
                {
                    x.Event.EventName, EventType = texts[x.Event.Type], Adjustment = x.Event.Points, EventDate = Dates.Iso(x.Date), EventDateString = Dates.Uk(x.Date),
                    x.Event.Owner, x.Event.Subject, x.Event.Comments, OutcomeName = x.Event.Outcome, x.Event.OutcomeDescription, ActionName = x.Event.Action,
                    x.Event.ActionDescription, InstantDateString = Dates.Uk(x.Date), x.Event.Class, x.Event.Witness
                })
            };
        }));

        api.MapGet("/eventRecords/mcas/eventdetails/{sid:int}/{yid:int}", (int sid, int yid, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var texts = EventTexts(s, ctx.Caller().School);
            var year = Events(p, yid).ToList();
            var shownActions = (CoreEndpoints.Configuration(s, ctx.Caller().School).GetValueOrDefault("MCASBehaviourShowSelectedActionIDs") ?? "").Split(',', StringSplitOptions.TrimEntries);
            var all = p.Records.Behaviour.Where(e => Dates.Resolve(e.Date) <= DateTime.Today).Select(e => (Event: e, Date: Dates.Resolve(e.Date))).ToList();
            return new
            {
                Table = year.Select(x => new { x.Event.EventName, EventType = texts[x.Event.Type], Adjustment = x.Event.Points, EventDate = Dates.Iso(x.Date) }),
                Table4 = new[] { new
                {
                    ShowTotalPointsAllTime = all.Sum(x => x.Event.Points),
                    PositivePointsAllTime = all.Where(x => x.Event.Points > 0).Sum(x => x.Event.Points),
                    NegativePointsAllTime = all.Where(x => x.Event.Points < 0).Sum(x => x.Event.Points)
                } },
                // Action totals cover the actions the school's setting selects.
                Table5 = year.Where(x => x.Event.ActionID > 0 && shownActions.Contains(x.Event.ActionID.ToString())).Select(x => new
                {
                    x.Event.ActionID, ActionName = x.Event.Action, x.Event.ActionDescription, SortingOrder = x.Event.ActionID, Points = (int?)x.Event.Points,
                    SubjectID = (int?)null
                })
            };
        }));

        api.MapGet("/mcas/homework/behaviour/{sid:int}/{yid:int}/{size:int}/{page:int}", (int sid, int yid, int size, int page, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var list = p.Records.Homework.Select(h => (h, Due: Dates.Resolve(h.Due))).Where(x => Dates.AcademicYear(x.Due) == yid).OrderByDescending(x => x.Due).ToList();
            return new
            {
                TotalRecordCount = list.Count,
                HomeworkList = list.Skip(Math.Max(0, page - 1) * Math.Max(1, size)).Take(Math.Max(1, size)).Select(x => new
                {
                    x.h.Subject, Owner = x.h.AssignedBy, EventDateString = Dates.Uk(x.Due), Comments = $"{x.h.Title}: {x.h.Description}"
                })
            };
        }));

        api.MapGet("/mcas/homework/extendeddetails/{sid:int}/{d:int}/{m:int}/{y:int}", (int sid, int d, int m, int y, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var school = ctx.Caller().School;
            var year = Dates.AcademicYear(new DateTime(y, m, d));
            var list = p.Records.Homework.Where(h => Dates.AcademicYear(Dates.Resolve(h.Set)) == year).OrderByDescending(h => Dates.Resolve(h.Due)).ToList();
            return new
            {
                Table = list.Select(h =>
                {
                    var due = Dates.Resolve(h.Due);
                    var status = h.Submitted ? "Completed" : due < DateTime.Today ? "Missed" : "Not Completed";
                    return new
                    {
                        HomeworkID = h.ID, SchoolID = school.ID, school.SchoolName, HomeworkTitle = h.Title, CollectionDescription = h.Subject,
                        HomeworkDescription = h.Description, DueDate = Dates.Iso(due), DueDateString = Dates.Uk(due),
                        AssignedDate = Dates.Iso(Dates.Resolve(h.Set)), AssignedDateString = Dates.Uk(Dates.Resolve(h.Set)),
                        HStatus = status, ShowTeacherReviewedIndicator = h.Submitted, TeacherReviewStatus = h.Reviewed ? "Reviewed" : "Not Reviewed",
                        h.Score, h.AssignedBy, h.StudentComment, h.TeacherComment, h.SubmissionFileName
                    };
                }),
                Table2 = list.SelectMany(h => h.Resources.Select((r, i) => new
                {
                    HomeworkID = h.ID, FileID = h.ID * 10 + i, FileName = r, ResourceType = r.StartsWith("http") ? "Url" : "File"
                }))
            };
        }));

        api.MapGet("/mcas/quiz/extendeddetails/{sid:int}/{d:int}/{m:int}/{y:int}", (int sid, int d, int m, int y, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var school = ctx.Caller().School;
            var list = p.Records.Quizzes.Where(q => Dates.AcademicYear(Dates.Resolve(q.Available)) == Dates.AcademicYear(new DateTime(y, m, d))).ToList();
            return new
            {
                Table = list.Select(q => new
                {
                    QuizID = q.ID, QuizTitle = q.Title, QuizDescription = q.Description, AvailableFrom = Dates.Iso(Dates.Resolve(q.Available)),
                    DueDate = Dates.Iso(Dates.Resolve(q.Due)), CollectionID = p.Records.Timetable.Select(l => l.Subject).Distinct().ToList().IndexOf(q.Subject) + 1,
                    CollectionDescription = q.Subject, q.MaximumScore, Score = q.Submitted ? q.Score : 0, IsQuizSubmitted = q.Submitted ? 1 : 0,
                    ShowTeacherReviewedIndicator = q.Reviewed, q.AssignedBy, school.SchoolName
                }),
                Table2 = list.SelectMany(q => q.Resources.Select((r, i) => new { QuizID = q.ID, QuizResourceID = i + 1, ResourceFileName = r, school.SchoolName }))
            };
        }));

        api.MapGet("/students/{sid:int}/quizzes/resources/{quizId:int}/{resourceId:int}/{question:int}", (int sid, int quizId, int resourceId, HttpContext ctx, SchoolState s) =>
        {
            var quiz = OwnPupil(ctx.Caller(), s, sid)?.Records.Quizzes.FirstOrDefault(q => q.ID == quizId);
            var name = quiz?.Resources.ElementAtOrDefault(resourceId - 1);
            return name == null ? Results.NotFound() : SchoolServerHost.JsonString(Convert.ToBase64String(Dates.Pdf(name, $"{quiz.Subject} - {quiz.Title}. {quiz.Description}")));
        });

        api.MapGet("/mcas/homework/resourceFile/{fileId:int}", (int fileId, HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var hw = caller.Contact.Pupils.Select(id => s.Pupil(caller.School.ID, id)).Where(p => p != null)
                .SelectMany(p => p.Records.Homework).FirstOrDefault(h => h.ID == fileId / 10);
            var name = hw?.Resources.ElementAtOrDefault(fileId % 10);
            if (name == null || name.StartsWith("http")) return Results.NotFound();
            return SchoolServerHost.JsonString(Convert.ToBase64String(Dates.Pdf(name, $"{hw.Subject} - {hw.Title}. {hw.Description}")));
        });

        api.MapGet("/exams/mcas/results/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var school = ctx.Caller().School;
            return new { Table = p.Records.ExamResults.Select(r => new
            {
                SchoolID = school.ID, school.SchoolName, r.Exam, ExamLavel = r.Level, r.Grade, r.Season,
                BackgroudColor = r.Grade is "U" or "1" or "2" or "3" ? "#F44336" : "#4CAF50",
                r.CourseworkGrade, r.ForecastGrade, r.Result1, r.Result2, r.MarkGrade, r.Board
            }) };
        }));

        api.MapGet("/exams/mcas/timetable/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var school = ctx.Caller().School;
            return new { Table = p.Records.Exams.Select(e => (e, At: Dates.At(Dates.Resolve(e.Date), e.Start))).OrderByDescending(x => x.At).Select(x => new
            {
                school.SchoolName, x.e.ExamName, Date = Dates.Iso(x.At), DateString = x.At.ToString("dddd dd MMMM yyyy HH:mm", CultureInfo.InvariantCulture),
                ExamLocation = x.e.Room, ExamRoom = x.e.Room, SeatLocation = x.e.Seat, ExamDuration = x.e.Minutes, ShouldShowMinutesLabel = x.e.Minutes > 0
            }) };
        }));

        api.MapGet("/studentDetails/reports/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p => new
        {
            Table = p.Records.Reports.Select((r, i) => (r, i, Published: Dates.Resolve(r.Published))).Where(x => x.Published <= DateTime.Today)
                .OrderByDescending(x => x.Published).Select(x => new
                {
                    PublishedDocumentName = x.r.Name, PublishedDate = Dates.Iso(x.Published), DMSPath = $"reports/{ctx.Caller().School.ID}/{p.ID}/{x.i}",
                    FormatType = "PDF", YearName = $"{Dates.AcademicYear(x.Published)}/{Dates.AcademicYear(x.Published) + 1}", TermName = x.r.Term,
                    IsEncrypted = true, DocumentName = $"{x.r.Name}.pdf"
                })
        }));

        api.MapPost("/studentDetails/report", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var parts = ((await ctx.Body()).Get("filePath") ?? "").Split('/');
            if (parts.Length != 4 || parts[0] != "reports" || parts[1] != caller.School.ID || !int.TryParse(parts[2], out var sid) || !int.TryParse(parts[3], out var i))
                return Results.NotFound();
            var report = OwnPupil(caller, s, sid)?.Records.Reports.ElementAtOrDefault(i);
            if (report == null || Dates.Resolve(report.Published) > DateTime.Today) return Results.NotFound();
            var pupil = s.Pupil(caller.School.ID, sid);
            return SchoolServerHost.JsonString(Convert.ToBase64String(Dates.Pdf($"{report.Name} - {pupil.PreferredFullName}", report.Text)));
        });

        api.MapGet("/studentdetails/onReport/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p => new
        {
            Table = p.Records.OnReport.OrderByDescending(r => Dates.Resolve(r.Start)).SelectMany(r =>
            {
                DateTime start = Dates.Resolve(r.Start), end = Dates.Resolve(r.End);
                var live = DateTime.Today >= start && DateTime.Today <= end ? 1 : 0;
                var entries = r.Entries.Select(e => (e, Date: Dates.Resolve(e.Date))).Where(x => x.Date <= DateTime.Today).OrderByDescending(x => x.Date).ToList();
                object Row(OnReportEntry e, DateTime date) => new
                {
                    OnReportStudentID = r.ID, IsLive = live, Date = Dates.Iso(date), StartDate = Dates.Iso(start), EndDate = Dates.Iso(end),
                    ReportTextString = live == 1 ? "Currently on report" : "Report completed", ReportDateString = $"{Dates.Uk(start)} - {Dates.Uk(end)}",
                    r.Reason, r.AdditionalComment, r.ConclusiveComment, e?.Class, e?.Subject, e?.Teacher, e?.TeacherComment,
                    BehaviourRating = e?.Rating ?? 0, e?.SignedBy
                };
                return entries.Count == 0 ? new[] { Row(null, start) } : entries.Select(x => Row(x.e, x.Date));
            })
        }));

        api.MapGet("/timetable/mcas/studentTimetableByWeekStart", (int studentid, int year, int month, int date, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, studentid, p =>
        {
            var school = ctx.Caller().School;
            var day = new DateTime(year, month, date);
            var monday = day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
            return new { Table = Enumerable.Range(0, 5).Select(i => monday.AddDays(i)).Where(d => Dates.IsSchoolDay(school, d, Dates.AcademicYear(d)))
                .SelectMany(d => p.Records.Timetable.Where(l => l.Day == (int)d.DayOfWeek).OrderBy(l => l.Start).Select(l => new
                {
                    StartDate = Dates.Iso(Dates.At(d, l.Start)), EndDate = Dates.Iso(Dates.At(d, l.End)), SubjectColour = l.Colour,
                    TimeAndPeriods = $"{l.Period} {l.Start} - {l.End}", school.SchoolName, l.Class, l.Subject, TeacherName = l.Teacher, l.Room
                })) };
        }));

        api.MapGet("/calendars/mcas/academiccalendar", (HttpContext ctx) =>
        {
            var school = ctx.Caller().School;
            var year = Dates.AcademicYear(DateTime.Today);
            // Dated events falling on a weekend move to the Monday after.
            var events = school.Calendar.Events.Select(e => (e, Date: Dates.Resolve(e.Date, year)))
                .Select(x => (x.e, Date: x.Date.AddDays(x.Date.DayOfWeek switch { DayOfWeek.Saturday => 2, DayOfWeek.Sunday => 1, _ => 0 })))
                .OrderBy(x => x.Date).ToList();
            var legend = new[]
            {
                ("SCHL", "School Day", "FFFFFF", "000000"), ("-", "Weekend", "EEEEEE", "9E9E9E"), ("$", "School Holiday", "FFE082", "000000"),
                ("#", "Staff Training Day", "90CAF9", "000000"), ("*", "Bank Holiday", "EF9A9A", "000000")
            };
            string Code(DateTime d)
            {
                if (d.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) return "-";
                var closure = school.Calendar.Closures.FirstOrDefault(c => Dates.Resolve(c.Date, year) == d);
                if (closure != null) return closure.Code;
                return Dates.IsSchoolDay(school, d, year) ? "SCHL" : "$";
            }
            return Results.Json(new
            {
                Table = Enumerable.Range(0, (Dates.YearStart(year + 1) - Dates.YearStart(year)).Days).Select(i => Dates.YearStart(year).AddDays(i)).Select(d =>
                {
                    var code = Code(d);
                    var l = legend.First(x => x.Item1 == code);
                    return new
                    {
                        Day = Dates.Iso(d), HasDiaryEvents = events.Any(x => x.Date == d), DayStatusCode = code,
                        DayStatusDescription = school.Calendar.Closures.FirstOrDefault(c => Dates.Resolve(c.Date, year) == d)?.Description ?? l.Item2,
                        AMTextColour = l.Item4
                    };
                }),
                Table1 = legend.Select(l => new { DayStatusCode = l.Item1, DayStatusDescription = l.Item2, ColourCode = l.Item3, TextColour = l.Item4 }),
                Table2 = events.Select(x => new
                {
                    EventStartDate = Dates.Iso(Dates.At(x.Date, x.e.Time)), EventName = x.e.Name, EventDescription = x.e.Description, x.e.Location,
                    EventDateAndTimeString = x.Date.ToString("dddd dd MMMM yyyy", CultureInfo.InvariantCulture) + (x.e.Time == null ? "" : " " + x.e.Time),
                    EventDisplayText = $"<b>{System.Net.WebUtility.HtmlEncode(x.e.Name)}</b><br/>{System.Net.WebUtility.HtmlEncode(x.e.Description)}"
                })
            });
        });

        api.MapGet("/mcas/importantDocuments/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
            ctx.Caller().School.Documents.Where(d => !d.Consent && Dates.Resolve(d.StartDate) <= DateTime.Today).OrderByDescending(d => Dates.Resolve(d.StartDate))
                .Select(d => new { ImportantDocumentAttachmentID = d.ID, d.Title, StartDate = Dates.Iso(Dates.Resolve(d.StartDate)), d.Message, d.FileName })));

        api.MapPost("/mcas/importantDocuments/file/{id:int}", (int id, HttpContext ctx) =>
        {
            var doc = ctx.Caller().School.Documents.FirstOrDefault(d => d.ID == id && !d.Consent && Dates.Resolve(d.StartDate) <= DateTime.Today);
            return doc == null ? Results.NotFound() : SchoolServerHost.JsonString(Convert.ToBase64String(Dates.Pdf(doc.Title, doc.Text)));
        });

        api.MapGet("/mcas/parentalconsents/StudentParentalConsents/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => WithPupil(ctx, s, sid, p =>
        {
            var revokeAllowed = CoreEndpoints.Configuration(s, ctx.Caller().School).GetValueOrDefault("MCASAllowParentToParentalConsentEnabled") == "True";
            lock (s.Sync)
                return ctx.Caller().School.ConsentTypes.Select(c =>
                {
                    var granted = s.ConsentAnswers.TryGetValue((p.ID, c.ParentalConsentTypeID), out var g) ? g : c.Default;
                    return new { c.ParentalConsentTypeID, c.Title, c.Statement, IsGranted = granted, DisableSwtichConsent = granted && !revokeAllowed };
                }).ToList();
        }));

        api.MapPost("/mcas/parentalconsents/SaveStudentParentalConsents", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var b = await ctx.Body();
            var pupil = OwnPupil(caller, s, b.GetInt("userID") ?? 0);
            if (pupil == null || b.GetInt("ContactID") != caller.Contact.ID) return Results.BadRequest(new { Message = "Unknown pupil." });
            static IEnumerable<int> Ids(string list) => (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse);
            var types = caller.School.ConsentTypes.ToDictionary(c => c.ParentalConsentTypeID);
            List<int> granted = Ids(b.Get("GrantedParentalConsentTypes")).ToList(), revoked = Ids(b.Get("RevokedParentalConsentTypes")).ToList();
            if (granted.Concat(revoked).Any(id => !types.ContainsKey(id))) return Results.BadRequest(new { Message = "Unknown consent." });
            var revokeAllowed = CoreEndpoints.Configuration(s, caller.School).GetValueOrDefault("MCASAllowParentToParentalConsentEnabled") == "True";
            lock (s.Sync)
            {
                bool Current(int id) => s.ConsentAnswers.TryGetValue((pupil.ID, id), out var g) ? g : types[id].Default;
                if (!revokeAllowed && revoked.Any(Current)) return Results.BadRequest(new { Message = "Revokes are not allowed." });
                foreach (var id in granted) s.ConsentAnswers[(pupil.ID, id)] = true;
                foreach (var id in revoked) s.ConsentAnswers[(pupil.ID, id)] = false;
            }
            return Results.Ok();
        });

        api.MapGet("/mcas/personDetails/consentDocuments", (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            lock (s.Sync)
                return Results.Json(caller.School.Documents.Where(d => d.Consent).Select(d => new
                {
                    DocumentID = d.ID, DocumentTitle = d.Title, DocumentName = d.FileName, DocumentData = Convert.ToBase64String(Dates.Pdf(d.Title, d.Text)),
                    IsActive = true, IncludeInAdmissionForm = false, d.AckRequired,
                    IsChecked = s.AcknowledgedDocuments.TryGetValue(caller.Contact.ID, out var ack) && ack.Contains(d.ID)
                }).ToList());
        });

        api.MapGet("/mcas/personDetails/getUserConsent/{uid:int}", (int uid, HttpContext ctx, SchoolState s) =>
        {
            if (uid != ctx.Caller().Contact.ID) return Auth.Unauthorized();
            lock (s.Sync) return Results.Json(s.AcknowledgedDocuments.TryGetValue(uid, out var ack) ? ack.OrderBy(i => i).ToList() : new List<int>());
        });

        api.MapPost("/mcas/personDetails/saveUserConsent", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var b = await ctx.Body();
            var docId = b.GetInt("DataConsentDocumentID");
            if (b.GetInt("ContactID") != caller.Contact.ID || !caller.School.Documents.Any(d => d.Consent && d.ID == docId)) return Results.BadRequest();
            lock (s.Sync)
            {
                if (!s.AcknowledgedDocuments.TryGetValue(caller.Contact.ID, out var ack)) s.AcknowledgedDocuments[caller.Contact.ID] = ack = new HashSet<int>();
                ack.Add(docId.Value);
            }
            return Results.Ok();
        });
    }

    public static IResult WithPupil(HttpContext ctx, SchoolState s, int sid, Func<Pupil, object> body)
    {
        var pupil = OwnPupil(ctx.Caller(), s, sid);
        return pupil == null ? Results.NotFound() : Results.Json(body(pupil));
    }

    /// <summary>Runs the body for the caller's pupil and an item found for them (404 otherwise), under the state lock; an IResult from the body is returned as is.</summary>
    public static IResult WithItem<T>(HttpContext ctx, SchoolState s, int sid, Func<School, Pupil, T> find, Func<School, Pupil, T, object> body) where T : class
    {
        var school = ctx.Caller().School;
        var pupil = OwnPupil(ctx.Caller(), s, sid);
        var item = pupil == null ? null : find(school, pupil);
        if (item == null) return Results.NotFound();
        lock (s.Sync)
        {
            var result = body(school, pupil, item);
            return result as IResult ?? Results.Json(result);
        }
    }

    /// <summary>
    /// Registered sessions of the school year up to now: present unless the pupil's record (dates of the current
    /// school year) says otherwise; sessions of today not yet registered are not taken.
    /// </summary>
    static IEnumerable<Session> Sessions(School school, Pupil p, int year)
    {
        var now = DateTime.Now;
        for (var d = Dates.YearStart(year); d <= now.Date && d < Dates.YearStart(year + 1); d = d.AddDays(1))
        {
            if (!Dates.IsSchoolDay(school, d, year)) continue;
            var exception = p.Records.Attendance.FirstOrDefault(a => Dates.Resolve(a.Date) == d);
            yield return new Session(d, "AM", d < now.Date || now.TimeOfDay >= new TimeSpan(9, 0, 0) ? exception?.AM ?? "/" : "-");
            yield return new Session(d, "PM", d < now.Date || now.TimeOfDay >= new TimeSpan(13, 30, 0) ? exception?.PM ?? "\\" : "-");
        }
    }

    static Dictionary<string, (string Label, string Colour)> AttendanceColours(SchoolState s, School school)
    {
        var config = CoreEndpoints.Configuration(s, school);
        (string, string) Read(string key)
        {
            var parts = (config.GetValueOrDefault($"MCASAttendanceModule{key}Attendance") ?? key + ",9E9E9E").Split(',');
            return (parts[0], parts.Length > 1 ? parts[1] : "9E9E9E");
        }
        return new[] { "Present", "AuthorisedAbsent", "UnauthorisedAbsent", "Late", "NotTaken" }.ToDictionary(k => k, Read);
    }

    static IEnumerable<(BehaviourEvent Event, DateTime Date)> Events(Pupil p, int year) =>
        p.Records.Behaviour.Select(e => (e, Date: Dates.Resolve(e.Date)))
            .Where(x => x.Date <= DateTime.Today && Dates.AcademicYear(x.Date) == year).OrderByDescending(x => x.Date);

    static Dictionary<string, string> EventTexts(SchoolState s, School school)
    {
        var config = CoreEndpoints.Configuration(s, school);
        return new Dictionary<string, string>
        {
            ["Positive"] = config.GetValueOrDefault("MCASBehaviourModuleEventTypesPositiveText"),
            ["Negative"] = config.GetValueOrDefault("MCASBehaviourModuleEventTypesNegativeText"),
            ["Neutral"] = config.GetValueOrDefault("MCASBehaviourModuleEventTypesNaturalText")
        };
    }
}
