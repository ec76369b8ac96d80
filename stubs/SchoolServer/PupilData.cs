// Stands in for the school's per-pupil records (attendance, behaviour, homework, exams, reports, timetable, calendar, documents).
using System.Globalization;
using System.Text;

namespace SchoolServer;

public class PupilRecords
{
    public List<AttendanceException> Attendance { get; set; } = new();
    public List<Lesson> Timetable { get; set; } = new();
    public List<BehaviourEvent> Behaviour { get; set; } = new();
    public List<Homework> Homework { get; set; } = new();
    public List<Quiz> Quizzes { get; set; } = new();
    public List<Exam> Exams { get; set; } = new();
    public List<ExamResult> ExamResults { get; set; } = new();
    public List<Report> Reports { get; set; } = new();
    public List<OnReportPeriod> OnReport { get; set; } = new();
}

/// <summary>A session mark other than the default present ("/" AM, "\" PM).</summary>
public class AttendanceException { public string Date { get; set; } public string AM { get; set; } public string PM { get; set; } }

public class Lesson
{
    public int Day { get; set; }
    public string Period { get; set; }
    public string Start { get; set; }
    public string End { get; set; }
    public string Subject { get; set; }
    public string Class { get; set; }
    public string Teacher { get; set; }
    public string Room { get; set; }
    public string Colour { get; set; }
}

public class BehaviourEvent
{
    public string Date { get; set; }
    public string Type { get; set; }
    public string EventName { get; set; }
    public int Points { get; set; }
    public string Subject { get; set; }
    public string Owner { get; set; }
    public string Comments { get; set; }
    public string Outcome { get; set; }
    public string OutcomeDescription { get; set; }
    public int ActionID { get; set; }
    public string Action { get; set; }
    public string ActionDescription { get; set; }
    public string Class { get; set; }
    public string Witness { get; set; }
}

public class Homework
{
    public int ID { get; set; }
    public string Subject { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Set { get; set; }
    public string Due { get; set; }
    public string AssignedBy { get; set; }
    public bool Submitted { get; set; }
    public bool Reviewed { get; set; }
    public string Score { get; set; }
    public string StudentComment { get; set; }
    public string TeacherComment { get; set; }
    public string SubmissionFileName { get; set; }
    public List<string> Resources { get; set; } = new();
}

public class Quiz
{
    public int ID { get; set; }
    public string Subject { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Available { get; set; }
    public string Due { get; set; }
    public string AssignedBy { get; set; }
    public double MaximumScore { get; set; }
    public double Score { get; set; }
    public bool Submitted { get; set; }
    public bool Reviewed { get; set; }
    public List<string> Resources { get; set; } = new();
}

public class Exam { public string Date { get; set; } public string Start { get; set; } public string ExamName { get; set; } public int Minutes { get; set; } public string Room { get; set; } public string Seat { get; set; } }

public class ExamResult
{
    public string Season { get; set; }
    public string Exam { get; set; }
    public string Level { get; set; }
    public string Grade { get; set; }
    public string Board { get; set; }
    public string CourseworkGrade { get; set; }
    public string ForecastGrade { get; set; }
    public string Result1 { get; set; }
    public string Result2 { get; set; }
    public string MarkGrade { get; set; }
}

public class Report { public string Name { get; set; } public string Published { get; set; } public string Term { get; set; } public string Text { get; set; } }

public class OnReportPeriod
{
    public int ID { get; set; }
    public string Start { get; set; }
    public string End { get; set; }
    public string Reason { get; set; }
    public string AdditionalComment { get; set; }
    public string ConclusiveComment { get; set; }
    public List<OnReportEntry> Entries { get; set; } = new();
}

public class OnReportEntry { public string Date { get; set; } public string Class { get; set; } public string Subject { get; set; } public string Teacher { get; set; } public string TeacherComment { get; set; } public int Rating { get; set; } public string SignedBy { get; set; } }

public class SchoolCalendar
{
    public List<Term> Terms { get; set; } = new();
    /// <summary>Non-teaching days inside terms: Code "#" INSET, "*" bank holiday.</summary>
    public List<CalendarDay> Closures { get; set; } = new();
    public List<CalendarEvent> Events { get; set; } = new();
}

public class Term { public string Name { get; set; } public string Start { get; set; } public string End { get; set; } }
public class CalendarDay { public string Date { get; set; } public string Code { get; set; } public string Description { get; set; } }
public class CalendarEvent { public string Date { get; set; } public string Time { get; set; } public string Name { get; set; } public string Description { get; set; } public string Location { get; set; } }

public class Option
{
    public int SetupID { get; set; }
    public int FormID { get; set; }
    public string Name { get; set; }
    public string Opens { get; set; }
    public string Closes { get; set; }
    public List<int> YearGroups { get; set; } = new();
    public List<string> Choices { get; set; } = new();
    public bool ViewOnly { get; set; }
}

public class Document
{
    public int ID { get; set; }
    public string Title { get; set; }
    public string Message { get; set; }
    public string StartDate { get; set; }
    public string FileName { get; set; }
    public string Text { get; set; }
    /// <summary>Data-collection document the parent acknowledges rather than a notice.</summary>
    public bool Consent { get; set; }
    public bool AckRequired { get; set; }
}

public class ConsentType { public int ParentalConsentTypeID { get; set; } public string Title { get; set; } public string Statement { get; set; } public bool Default { get; set; } }

public static class Dates
{
    // The stand-in school's years are 52 weeks each, and the current one began on the Monday 15 weeks before this
    // week's, so that today always lies at the same place in the seeded year (in its week of "Y-12-15"), whatever
    // day the server runs on. A year is named by the start year of the real school year holding today.
    static int CurrentYear => DateTime.Today.Month >= 9 ? DateTime.Today.Year : DateTime.Today.Year - 1;

    /// <summary>First day (a Monday) of the stand-in school year.</summary>
    public static DateTime YearStart(int year) => Monday(DateTime.Today).AddDays(7 * (52 * (year - CurrentYear) - 15));

    /// <summary>The stand-in school year holding the day.</summary>
    public static int AcademicYear(DateTime day) => CurrentYear + (int)Math.Floor((day.Date - YearStart(CurrentYear)).Days / 364.0);

    /// <summary>
    /// Seed dates: "Y-09-04" / "Y+1-02-17" (that day of the given school year, default the current one, as it falls
    /// in the school year that began on Monday 1 September 2025), "+3" / "-10" (days from today), "-1w3" (weekday 3
    /// of the week one week back) or a plain date.
    /// </summary>
    public static DateTime Resolve(string text, int? year = null)
    {
        if (string.IsNullOrEmpty(text)) return DateTime.MinValue;
        var w = text.IndexOf('w');
        if (w > 0) return Monday(DateTime.Today).AddDays(7 * int.Parse(text.Substring(0, w), CultureInfo.InvariantCulture) + int.Parse(text.Substring(w + 1), CultureInfo.InvariantCulture) - 1);
        if (text[0] == '+' || text[0] == '-') return DateTime.Today.AddDays(int.Parse(text, CultureInfo.InvariantCulture));
        if (text[0] == 'Y')
        {
            var dash = text.IndexOf('-');
            var later = dash > 1 ? int.Parse(text.Substring(1, dash - 1), CultureInfo.InvariantCulture) : 0;
            var day = DateTime.ParseExact(2025 + later + text.Substring(dash), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return YearStart(year ?? AcademicYear(DateTime.Today)).AddDays((day - new DateTime(2025, 9, 1)).Days);
        }
        return DateTime.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>A seed moment: a date as in <see cref="Resolve"/>, optionally followed by " HH:mm".</summary>
    public static DateTime When(string text)
    {
        var parts = (text ?? "").Split(' ');
        return parts.Length > 1 ? At(Resolve(parts[0]), parts[1]) : Resolve(parts[0]);
    }

    public static DateTime Monday(DateTime d) => d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7));

    public static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
    public static string Uk(DateTime d) => d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    public static DateTime At(DateTime day, string time) => day.Date + TimeSpan.Parse(time ?? "00:00", CultureInfo.InvariantCulture);

    /// <summary>Term day that is a weekday and not a closure.</summary>
    public static bool IsSchoolDay(School school, DateTime day, int year) =>
        day.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday)
        && school.Calendar.Terms.Any(t => day >= Resolve(t.Start, year) && day <= Resolve(t.End, year))
        && !school.Calendar.Closures.Any(c => Resolve(c.Date, year) == day);

    /// <summary>A one-page PDF showing the title and text, standing in for the school's stored files.</summary>
    public static byte[] Pdf(string title, string text)
    {
        static string Esc(string s) => (s ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        var lines = new List<string> { $"BT /F1 18 Tf 50 790 Td ({Esc(title)}) Tj ET" };
        var y = 760;
        foreach (var line in Wrap(text ?? "", 90)) { lines.Add($"BT /F1 11 Tf 50 {y} Td ({Esc(line)}) Tj ET"); y -= 16; }
        var stream = string.Join("\n", lines);
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {Encoding.Latin1.GetByteCount(stream)} >>\nstream\n{stream}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++) { offsets.Add(pdf.Length); pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n"); }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) pdf.Append($"{o:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }

    static IEnumerable<string> Wrap(string text, int width)
    {
        var line = new StringBuilder();
        foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (line.Length > 0 && line.Length + word.Length + 1 > width) { yield return line.ToString(); line.Clear(); }
            if (line.Length > 0) line.Append(' ');
            line.Append(word);
        }
        if (line.Length > 0) yield return line.ToString();
    }
}

/// <summary>A custom ("user defined") data-collection field: FieldType 1 yes/no, 2 date, 8 one option, 9 several options, else text.</summary>
public class CustomField
{
    public int ID { get; set; }
    public string Title { get; set; }
    public int FieldType { get; set; }
    public bool Required { get; set; }
    /// <summary>Asked about the pupil (else about the contact).</summary>
    public bool Student { get; set; }
    /// <summary>Only on the admissions form.</summary>
    public bool Admission { get; set; }
    public string Default { get; set; }
    public List<FieldOption> Options { get; set; } = new();
}

public class FieldOption { public int ID { get; set; } public string Text { get; set; } }

/// <summary>A special-needs provision (Provision set) or need (TypeOfNeed set).</summary>
public class SenEntry
{
    public string Provision { get; set; }
    public string TypeOfNeed { get; set; }
    public int Priority { get; set; }
    public string NeedNote { get; set; }
    public string StartDate { get; set; }
    public string EndDate { get; set; }
    public string ReviewDate { get; set; }
}
