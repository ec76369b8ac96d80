// Stands in for the school's dinner services: weekly menus, each pupil's meal choices (saved and deleted within the
// cut-off), clashes with withdrawn dishes, and the dinner history with dinner-money payments.
using System.Text.Json;

namespace SchoolServer;

public static class DinnerEndpoints
{
    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("/api/v1/dinner").RequireToken();

        // Body {StudentID, StartDate, EndDate} ("yyyy-MM-dd" or "" for every week offered).
        api.MapPost("/FindStudentDinnerMenuDetails", async (HttpContext ctx, SchoolState s) =>
        {
            var b = await ctx.Body();
            var school = ctx.Caller().School;
            var weeks = Enumerable.Range(-2, 7).Select(i => Dates.Monday(DateTime.Today).AddDays(7 * i)).ToList();
            DateTime from = Day(b.Get("StartDate")) ?? weeks[0], to = Day(b.Get("EndDate")) ?? weeks[^1].AddDays(6);
            return PupilEndpoints.WithPupil(ctx, s, b.GetInt("StudentID") ?? 0, p =>
            {
                lock (s.Sync)
                {
                    var days = MenuDays(school, from, to).ToList();
                    return new
                    {
                        SelectionWeeks = weeks.Select(w => new { StartDate = Dates.Iso(w), EndDate = Dates.Iso(w.AddDays(6)), StartDateDate = Dates.Iso(w), EndDateDate = Dates.Iso(w.AddDays(6)) }),
                        DinnerMenuRegisters = Derived.Dinners(s, school.ID, p.ID).Select(r => (r, Date: Dates.Resolve(r.Date))).Where(x => x.Date >= from && x.Date <= to)
                            .SelectMany(x => x.r.Items.Select(i => new
                            {
                                DinnerRegisterID = x.r.ID, DinnerMealChoiceItemID = i, DinnerDate = Dates.Iso(x.Date), DinnerMenuID = x.r.MenuID,
                                MenuName = Menu(school, x.r.MenuID)?.Name, FoodOptionName = Menu(school, x.r.MenuID)?.Items.FirstOrDefault(t => t.ID == i)?.Name
                            })).ToList(),
                        DinnerMealSelectionAvailableDays = days.Select(d => new
                        {
                            Date = Dates.Iso(d.Date), CalendarDate = Dates.Iso(d.Date), DinnerMenuID = d.Menu.ID, DinnerMenuName = d.Menu.Name, DinnerMealChoiceItemID = d.Item.ID,
                            DinnerMenuStatus = "Published", IsOptional = d.Item.Optional, d.Item.SortOrder, IsHidden = false, DinnerFoodOptionName = d.Item.Name,
                            DinnerFoodOptionDescription = d.Item.Description, NutritionalInformation = d.Item.Nutrition, d.Menu.Price
                        }).ToList(),
                        DinnerMenuConfigSettings = new
                        {
                            CutOffEnabled = school.Dinner.CutOffDaysCount > 0, CutOffDaysCountEnabled = school.Dinner.CutOffDaysCount > 0, school.Dinner.CutOffDaysCount,
                            CutOffWeekDayNumberEnabled = false, CutOffWeekDayNumber = 0
                        },
                        // DinnerBalance: what is left once every chosen meal is charged; CurrentDinnerBalance: the account now.
                        DinnerBalance = Derived.DinnerBalance(s, school, p.ID, DateTime.MaxValue),
                        CurrentDinnerBalance = Derived.DinnerBalance(s, school, p.ID, DateTime.Today)
                    };
                }
            });
        });

        api.MapGet("/FindClashedMealSelections/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => PupilEndpoints.WithPupil(ctx, s, sid, p =>
        {
            var school = ctx.Caller().School;
            lock (s.Sync)
                return Derived.Dinners(s, school.ID, sid).Select(r => (r, Date: Dates.Resolve(r.Date))).Where(x => x.Date >= DateTime.Today
                        && x.r.Items.Any(i => !MenuDays(school, x.Date, x.Date).Any(d => d.Menu.ID == x.r.MenuID && d.Item.ID == i)))
                    .Select(x => new { DinnerRegisterID = x.r.ID, DinnerDate = Dates.Iso(x.Date), DinnerMenuID = x.r.MenuID, MenuName = Menu(school, x.r.MenuID)?.Name }).ToList();
        }));

        // Body {StudentID, UserID, DinnerMenuID, DinnerDate "yyyy-MM-dd", DinnerMealChoiceItemIDs: [id]}: the day's meal replaces that day's choice.
        api.MapPost("/SaveStudentMenuSelections", async (HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            var b = await ctx.Body();
            var pupil = PupilEndpoints.OwnPupil(c, s, b.GetInt("StudentID") ?? 0);
            var ids = b.Child("DinnerMealChoiceItemIDs");
            var picks = ids.ValueKind != JsonValueKind.Array ? new()
                : ids.EnumerateArray().Select(e => (Item: e.TryGetInt32(out var i) ? i : 0, Menu: b.GetInt("DinnerMenuID") ?? 0, Date: Day(b.Get("DinnerDate")))).ToList();
            if (pupil == null || picks.Count == 0 || picks.Any(x => x.Date == null)) return Results.BadRequest(new { Message = "No meals were chosen." });
            lock (s.Sync)
            {
                var registers = new List<DinnerRegister>();
                foreach (var day in picks.GroupBy(x => x.Date.Value))
                {
                    var offered = MenuDays(c.School, day.Key, day.Key).Where(d => day.Any(x => x.Item == d.Item.ID && (x.Menu == 0 || x.Menu == d.Menu.ID))).ToList();
                    var error = Locked(c.School, day.Key) ?? (offered.Count != day.Count() || offered.Select(d => d.Menu.ID).Distinct().Count() != 1 ? "Those meals are not on the menu for that day."
                        : offered.Where(d => d.Item.Optional).GroupBy(d => d.Item.SortOrder).Any(g => g.Count() > 1) ? "Please choose one dish from each course." : null);
                    if (error != null) return Results.BadRequest(new { Message = error });
                    registers.Add(new DinnerRegister { SchoolID = c.School.ID, PupilID = pupil.ID, Date = Dates.Iso(day.Key), MenuID = offered[0].Menu.ID, Items = offered.Select(d => d.Item.ID).ToList() });
                }
                var replaced = Derived.Dinners(s, c.School.ID, pupil.ID).Where(r => registers.Any(n => Dates.Resolve(n.Date) == Dates.Resolve(r.Date))).ToList();
                var after = Derived.DinnerBalance(s, c.School, pupil.ID, DateTime.MaxValue) + replaced.Sum(r => Derived.MealPrice(c.School, r.MenuID)) - registers.Sum(r => Derived.MealPrice(c.School, r.MenuID));
                if (after < 0 && s.Settings(c.School).GetValueOrDefault("MCASDinnerMoneyModule_NegativeBalanceIsNotAllowed") == "True")
                    return Results.BadRequest(new { Message = $"There is not enough dinner money for these meals; please top up at least {Derived.Money(-after)}." });
                s.Seed.DinnerRegisters.RemoveAll(replaced.Contains);
                registers.ForEach(r => { r.ID = ++s.NextId; s.Seed.DinnerRegisters.Add(r); });
                return Results.Json(registers.Select(r => r.ID));
            }
        });

        api.MapGet("/DeleteStudentMenuSelections/{id:int}", (int id, HttpContext ctx, SchoolState s) =>
        {
            var c = ctx.Caller();
            lock (s.Sync)
            {
                var r = s.Seed.DinnerRegisters.FirstOrDefault(x => x.ID == id && x.SchoolID == c.School.ID && c.Contact.Pupils.Contains(x.PupilID));
                if (r == null) return Results.NotFound();
                var error = Locked(c.School, Dates.Resolve(r.Date));
                if (error != null) return Results.BadRequest(new { Message = error });
                s.Seed.DinnerRegisters.Remove(r);
                return Results.Json(true);
            }
        });

        // Table: meals taken (up to today) with their cost; Table1: dinner-money payments in (and transfers out).
        api.MapGet("/FindStudentDinnerDetails/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => PupilEndpoints.WithPupil(ctx, s, sid, p =>
        {
            var school = ctx.Caller().School;
            lock (s.Sync)
                return new
                {
                    Table = Derived.Dinners(s, school.ID, sid).Select(r => (r, Date: Dates.Resolve(r.Date))).Where(x => x.Date <= DateTime.Today).OrderByDescending(x => x.Date).Select(x => new
                    {
                        DinnerDate = Dates.Iso(x.Date), Cost = Derived.MealPrice(school, x.r.MenuID),
                        Detail = $"{Menu(school, x.r.MenuID)?.Name}: {string.Join(", ", x.r.Items.Select(i => Menu(school, x.r.MenuID)?.Items.FirstOrDefault(t => t.ID == i)?.Name))}"
                    }).ToList(),
                    Table1 = s.Seed.Ledger.Where(l => l.SchoolID == school.ID && l.Account == Derived.DinnerAccount(sid)).OrderByDescending(l => Dates.When(l.Date))
                        .Select(l => new { PaymentDate = Dates.Iso(Dates.When(l.Date)), l.Detail, l.Amount }).ToList()
                };
        }));
    }

    static DateTime? Day(string text) => DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d) ? d.Date : null;

    static DinnerMenu Menu(School school, int id) => school.Dinner.Menus.FirstOrDefault(m => m.ID == id);

    /// <summary>Dishes served: each weekday that is not a closure day, every menu's dishes for that weekday.</summary>
    static IEnumerable<(DateTime Date, DinnerMenu Menu, DinnerItem Item)> MenuDays(School school, DateTime from, DateTime to)
    {
        for (var d = from.Date; d <= to.Date; d = d.AddDays(1))
            if (d.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday) && !school.Calendar.Closures.Any(c => Dates.Resolve(c.Date, Dates.AcademicYear(d)) == d))
                foreach (var m in school.Dinner.Menus)
                    foreach (var i in m.Items.Where(i => !i.Hidden && (i.Days.Count == 0 || i.Days.Contains((int)d.DayOfWeek))))
                        yield return (d, m, i);
    }

    static string Locked(School school, DateTime day) =>
        day < DateTime.Today.AddDays(school.Dinner.CutOffDaysCount) ? "Dinner choices for that day can no longer be changed." : null;
}
