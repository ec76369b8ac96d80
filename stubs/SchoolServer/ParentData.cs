// Stands in for the school's records behind messages, announcements, the shop and payments, dinners, clubs and trips
// and parents' evenings, and for the figures the school's services derive from them (balances, spaces, amounts due).
namespace SchoolServer;

public class Staff { public int ID { get; set; } public string Name { get; set; } }

/// <summary>A stored file (message or announcement attachment, club letter); served as a PDF of its text.</summary>
public class FileItem { public int ID { get; set; } public string FileName { get; set; } public string Text { get; set; } }

public class Announcement
{
    public int ID { get; set; }
    public string Title { get; set; }
    public string Message { get; set; }
    public string Date { get; set; }
    public string EventDate { get; set; }
    public string Type { get; set; }
    public List<int> YearGroups { get; set; } = new();
    public List<FileItem> Attachments { get; set; } = new();
    public List<int> ReadBy { get; set; } = new();
    public List<int> RemovedBy { get; set; } = new();
}

public class Due { public decimal Amount { get; set; } public string Date { get; set; } }

public class Product
{
    public int ID { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public int CategoryID { get; set; }
    public string Category { get; set; }
    public string Description { get; set; }
    /// <summary>1 fixed price, 2 price range (Price..MaxPrice), 3 instalments (Deposit + Instalments, or part-pay from MinPayment).</summary>
    public int PriceOption { get; set; } = 1;
    public decimal Price { get; set; }
    public decimal MaxPrice { get; set; }
    public decimal Deposit { get; set; }
    public decimal MinPayment { get; set; }
    public bool PartPay { get; set; }
    public List<Due> Instalments { get; set; } = new();
    /// <summary>-1 = unlimited.</summary>
    public int Stock { get; set; } = -1;
    public int PerStudentLimit { get; set; }
    public bool Offline { get; set; }
    public bool ConsentRequired { get; set; }
    public string ConsentMessage { get; set; }
    public bool ParentalResponsibility { get; set; }
    public string DisplayStart { get; set; }
    public string DisplayEnd { get; set; }
    public List<int> YearGroups { get; set; } = new();
    public List<Variation> Variations { get; set; } = new();
    public string Image { get; set; }
    public decimal Total => PriceOption == 3 && !PartPay ? Deposit + Instalments.Sum(i => i.Amount) : PriceOption == 2 || PartPay ? MaxPrice : Price;
}

public class Variation { public int ID { get; set; } public string Name { get; set; } public decimal Price { get; set; } public int Stock { get; set; } = -1; }

public class Card
{
    public int ID { get; set; }
    public string SchoolID { get; set; }
    public int ContactID { get; set; }
    public string Holder { get; set; }
    public string Last4 { get; set; }
    /// <summary>1 Visa, 2 American Express, 3 Mastercard.</summary>
    public int Type { get; set; }
    public string ExpiryMonth { get; set; }
    public int ExpiryYear { get; set; }
    public string Token { get; set; }
}

/// <summary>Money in (+) or out (-) of an account: "dinner:{pupil}", "club:{club}:{pupil}", "paypoint:{contact}".</summary>
public class LedgerEntry
{
    public string SchoolID { get; set; }
    public string Account { get; set; }
    public string Date { get; set; }
    public decimal Amount { get; set; }
    public string Detail { get; set; }
}

public class Order
{
    public int ID { get; set; }
    public string SchoolID { get; set; }
    public int ContactID { get; set; }
    public string Date { get; set; }
    /// <summary>"Completed", "Awaiting Payment" (offline), "Processing" (with the card provider) or "Failed".</summary>
    public string State { get; set; }
    public string Method { get; set; }
    public decimal Total { get; set; }
    public string TransactionID { get; set; }
    public string AuthCode { get; set; }
    /// <summary>Stock taken, places and plans made.</summary>
    public bool Reserved { get; set; }
    public bool Paid { get; set; }
    public List<OrderLine> Lines { get; set; } = new();
    public Card NewCard { get; set; }
    public string Number => $"ORD-{ID}";
}

public class OrderLine
{
    /// <summary>"Product", "Dinner", "Club" (place on a club or trip) or "TopUp" (running-balance club).</summary>
    public string Kind { get; set; }
    public int ItemID { get; set; }
    public int VariationID { get; set; }
    public int PupilID { get; set; }
    public string Description { get; set; }
    public decimal Price { get; set; }
    public int Qty { get; set; } = 1;
    public bool IsDeposit { get; set; }
    public int InstalmentID { get; set; }
    public bool IsPartPay { get; set; }
    /// <summary>Buys the item (rather than paying an instalment of it).</summary>
    public bool Purchase { get; set; }
}

/// <summary>What a pupil still pays for a product or trip: instalment rows, or one part-pay row.</summary>
public class PaymentPlan
{
    public string Guid { get; set; }
    public string SchoolID { get; set; }
    public int PupilID { get; set; }
    public string Kind { get; set; }
    public int ItemID { get; set; }
    public string ItemName { get; set; }
    public bool PartPay { get; set; }
    public decimal MinPayment { get; set; }
    public bool Offline { get; set; }
    public List<PlanRow> Rows { get; set; } = new();
}

public class PlanRow { public int ID { get; set; } public int Number { get; set; } public string Name { get; set; } public decimal Amount { get; set; } public string Due { get; set; } }

public class Club
{
    public int ID { get; set; }
    public string Name { get; set; }
    /// <summary>1 club, 2 trip, 3 wraparound care.</summary>
    public int Type { get; set; }
    public string Description { get; set; }
    public string Teacher { get; set; }
    public string Room { get; set; }
    public List<string> Days { get; set; } = new();
    public string Start { get; set; }
    public int Minutes { get; set; }
    public string StartDate { get; set; }
    public string EndDate { get; set; }
    /// <summary>"Fixed", "Instalment", "Variable" or "RunningBalance".</summary>
    public string Price { get; set; }
    public decimal Cost { get; set; }
    public decimal VariableMin { get; set; }
    public decimal MinPayment { get; set; }
    /// <summary>Places; -1 = unlimited.</summary>
    public int Limit { get; set; } = -1;
    /// <summary>Places held by pupils whose families are not in this data.</summary>
    public int OtherPupils { get; set; }
    public bool WaitingList { get; set; }
    public bool Offline { get; set; }
    public bool PartPay { get; set; }
    public int BuyingOption { get; set; } = 2;
    public bool ConsentRequired { get; set; }
    public string ConsentMessage { get; set; }
    public List<int> YearGroups { get; set; } = new();
    public List<Due> Instalments { get; set; } = new();
    public List<ClubCharge> Charges { get; set; } = new();
    public List<FileItem> Attachments { get; set; } = new();
}

public class ClubCharge { public int ID { get; set; } public string Code { get; set; } public string Name { get; set; } public decimal Cost { get; set; } public bool Default { get; set; } }

/// <summary>A pupil's place: "Enrolled", "Waiting" or a basket "Hold" (until Expires).</summary>
public class ClubPlace
{
    public int ID { get; set; }
    public string SchoolID { get; set; }
    public int ClubID { get; set; }
    public int PupilID { get; set; }
    public int ContactID { get; set; }
    public string Status { get; set; }
    public string Since { get; set; }
    public DateTime? Expires { get; set; }
    public Dictionary<string, bool> Preferences { get; set; }
}

/// <summary>A booked running-balance session; Held = kept for a pending top-up until Expires.</summary>
public class ClubBooking
{
    public string SchoolID { get; set; }
    public int ClubID { get; set; }
    public int PupilID { get; set; }
    public string Date { get; set; }
    public int ChargeID { get; set; }
    public bool Held { get; set; }
    public DateTime? Expires { get; set; }
}

public class DinnerSetup { public int CutOffDaysCount { get; set; } public List<DinnerMenu> Menus { get; set; } = new(); }
public class DinnerMenu { public int ID { get; set; } public string Name { get; set; } public decimal Price { get; set; } public List<DinnerItem> Items { get; set; } = new(); }

public class DinnerItem
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Nutrition { get; set; }
    public bool Optional { get; set; }
    public int SortOrder { get; set; }
    /// <summary>Weekdays served (1 Monday .. 5 Friday); empty = every day.</summary>
    public List<int> Days { get; set; } = new();
    /// <summary>Withdrawn from the menu; selections already made with it clash.</summary>
    public bool Hidden { get; set; }
}

/// <summary>A pupil's meal for a day: the menu and the chosen items.</summary>
public class DinnerRegister
{
    public int ID { get; set; }
    public string SchoolID { get; set; }
    public int PupilID { get; set; }
    public string Date { get; set; }
    public int MenuID { get; set; }
    public List<int> Items { get; set; } = new();
}

public class ParentsEvening
{
    public int ID { get; set; }
    public int EventID { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Date { get; set; }
    public string Start { get; set; }
    public string End { get; set; }
    public int SlotMinutes { get; set; } = 10;
    public string Deadline { get; set; }
    public string Location { get; set; }
    public string Colour { get; set; }
    public bool ViewOnly { get; set; }
    public List<int> YearGroups { get; set; } = new();
    /// <summary>Slots booked by other families: teacher name -> "HH:mm" times.</summary>
    public Dictionary<string, List<string>> Taken { get; set; } = new();
}

public class EveningBooking
{
    public int ID { get; set; }
    public string SchoolID { get; set; }
    public int EveningID { get; set; }
    public int StaffID { get; set; }
    public string Time { get; set; }
    public int ContactID { get; set; }
    public int PupilID { get; set; }
    public int SubjectID { get; set; }
    public string Description { get; set; }
}

/// <summary>Figures derived from the records (call under SchoolState.Sync).</summary>
public static class Derived
{
    public static string DinnerAccount(int pupil) => $"dinner:{pupil}";
    public static string ClubAccount(int club, int pupil) => $"club:{club}:{pupil}";
    public static string PayPointAccount(int contact) => $"paypoint:{contact}";

    public static decimal Balance(SchoolState s, string school, string account) =>
        s.Seed.Ledger.Where(l => l.SchoolID == school && l.Account == account).Sum(l => l.Amount);

    public static IEnumerable<DinnerRegister> Dinners(SchoolState s, string school, int pupil) =>
        s.Seed.DinnerRegisters.Where(r => r.SchoolID == school && r.PupilID == pupil);

    public static decimal MealPrice(School school, int menu) => school.Dinner.Menus.FirstOrDefault(m => m.ID == menu)?.Price ?? 0;

    /// <summary>Dinner money paid in less the meals taken up to the day (DateTime.MaxValue: every meal chosen).</summary>
    public static decimal DinnerBalance(SchoolState s, School school, int pupil, DateTime upTo) =>
        Balance(s, school.ID, DinnerAccount(pupil)) - Dinners(s, school.ID, pupil).Where(r => Dates.Resolve(r.Date) <= upTo).Sum(r => MealPrice(school, r.MenuID));

    public static IEnumerable<ClubBooking> Bookings(SchoolState s, string school, int club, int pupil) =>
        s.Seed.ClubBookings.Where(b => b.SchoolID == school && b.ClubID == club && b.PupilID == pupil && (!b.Held || b.Expires > DateTime.Now));

    public static decimal SessionCost(Club club, int chargeId) => club.Charges.FirstOrDefault(c => c.ID == chargeId)?.Cost ?? club.Cost;

    public static (int Sessions, decimal Cost, decimal Paid) ClubAccountFigures(SchoolState s, string school, Club club, int pupil)
    {
        var booked = Bookings(s, school, club.ID, pupil).Where(b => !b.Held).ToList();
        return (booked.Count, booked.Sum(b => SessionCost(club, b.ChargeID)), Balance(s, school, ClubAccount(club.ID, pupil)));
    }

    public static IEnumerable<ClubPlace> Places(SchoolState s, string school, int club) =>
        s.Seed.ClubPlaces.Where(p => p.SchoolID == school && p.ClubID == club && (p.Status != "Hold" || p.Expires > DateTime.Now));

    public static ClubPlace Place(SchoolState s, string school, int club, int pupil) => Places(s, school, club).FirstOrDefault(p => p.PupilID == pupil);

    /// <summary>Free places for the pupil (own hold counts as free); int.MaxValue when unlimited.</summary>
    public static int FreePlaces(SchoolState s, string school, Club club, int pupil = 0)
    {
        if (club.Limit < 0) return int.MaxValue;
        var taken = Places(s, school, club.ID).Count(p => p.Status != "Waiting" && p.PupilID != pupil) + club.OtherPupils;
        return Math.Max(0, club.Limit - taken);
    }

    public static decimal PaidOn(SchoolState s, string school, int rowId) =>
        s.Seed.Orders.Where(o => o.SchoolID == school && o.Paid).SelectMany(o => o.Lines).Where(l => l.InstalmentID == rowId).Sum(l => l.Price * l.Qty);

    /// <summary>Amount still due on a plan row (a part-pay row is the whole remaining balance).</summary>
    public static decimal Remaining(SchoolState s, string school, PlanRow row) => Math.Max(0, row.Amount - PaidOn(s, school, row.ID));

    public static bool HasOutstanding(SchoolState s, string school, int pupil) =>
        s.Seed.Plans.Any(p => p.SchoolID == school && p.PupilID == pupil && p.Rows.Any(r => Remaining(s, school, r) > 0))
        || s.Seed.Orders.Any(o => o.SchoolID == school && o.State == "Awaiting Payment" && o.Lines.Any(l => l.PupilID == pupil));

    /// <summary>Session dates of a club: its weekdays between its start and end, except the school's closure days (a trip: its start date).</summary>
    public static IEnumerable<DateTime> Sessions(School school, Club club)
    {
        if (club.Days.Count == 0) { yield return Dates.Resolve(club.StartDate); yield break; }
        var end = Dates.Resolve(club.EndDate);
        for (var d = Dates.Resolve(club.StartDate); d <= end; d = d.AddDays(1))
            if (club.Days.Contains(d.DayOfWeek.ToString()) && !school.Calendar.Closures.Any(c => Dates.Resolve(c.Date, Dates.AcademicYear(d)) == d))
                yield return d;
    }

    public static int SessionId(Club club, DateTime date) => club.ID * 1000 + (date - Dates.Resolve(club.StartDate)).Days;

    /// <summary>Staff teaching the pupil (from the timetable) with their subjects.</summary>
    public static List<(Staff Staff, List<string> Subjects)> TeachersOf(School school, Pupil p) =>
        p.Records.Timetable.GroupBy(l => l.Teacher).Select(g => (school.Staff.FirstOrDefault(x => x.Name == g.Key), g.Select(l => l.Subject).Distinct().ToList()))
            .Where(x => x.Item1 != null).ToList();

    public static List<Staff> TeachersOf(SchoolState s, Caller c) =>
        s.PupilsOf(c.Contact).SelectMany(p => TeachersOf(c.School, p)).Select(x => x.Staff).Distinct().OrderBy(x => x.Name).ToList();

    public static int SubjectId(SchoolState s, School school, string subject) =>
        s.Seed.Pupils.Where(p => p.SchoolID == school.ID).SelectMany(p => p.Records.Timetable).Select(l => l.Subject).Distinct().OrderBy(x => x).ToList().IndexOf(subject) + 1;

    public static string Money(decimal v) => v.ToString("£0.00", System.Globalization.CultureInfo.InvariantCulture);
}
