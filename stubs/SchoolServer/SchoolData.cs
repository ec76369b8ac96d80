// Stands in for the school's data (schools, parent contacts, pupils and their records) held by the school's web services.
using System.Collections.Concurrent;
using System.Text.Json;

namespace SchoolServer;

/// <summary>
/// Holds in memory a JSON seed of schools, contacts, pupils and their records, plus the changing
/// state a running server builds on top of it; Load reads that seed with case-insensitive property
/// names and skips comments in the JSON. The SchoolState constructor rewrites each message date
/// that begins with '+', '-' or 'Y' through the Dates helpers, taking an optional time after a
/// space. It starts NextId at 1000 or the highest message or order ID, whichever is larger. Lookups
/// by school and ID return the first match or null, and Settings copies the defaults before laying
/// the school's own values over them.
/// </summary>
public class Seed
{
    public string MinimumAppVersion { get; set; }
    public Dictionary<string, string> DefaultSettings { get; set; } = new();
    public List<Page> Pages { get; set; } = new();
    public List<School> Schools { get; set; } = new();
    public List<Contact> Contacts { get; set; } = new();
    public List<Pupil> Pupils { get; set; } = new();
    public List<SchoolMessage> Messages { get; set; } = new();
    public List<BehaviourField> BehaviourFields { get; set; } = new();
    public Dictionary<string, List<Dictionary<string, object>>> Lookups { get; set; } = new();
    /// <summary>The postcode address finder's table.</summary>
    public List<AddressInfo> Postcodes { get; set; } = new();
    public Dictionary<string, string> Content { get; set; } = new();
    public List<Card> Cards { get; set; } = new();
    public List<LedgerEntry> Ledger { get; set; } = new();
    public List<Order> Orders { get; set; } = new();
    public List<PaymentPlan> Plans { get; set; } = new();
    public List<ClubPlace> ClubPlaces { get; set; } = new();
    public List<ClubBooking> ClubBookings { get; set; } = new();
    public List<DinnerRegister> DinnerRegisters { get; set; } = new();
    public List<EveningBooking> EveningBookings { get; set; } = new();
}

public class Page
{
    public string Name { get; set; }
    public string Title { get; set; }
    public string SubTitle { get; set; }
    public int SortOrder { get; set; }
    public string Icon { get; set; }
    public bool IsSideMenu { get; set; }
    public bool IsUserMenu { get; set; }
    public bool IsFooterMenu { get; set; }
}

public class BehaviourField { public string FieldName { get; set; } public string DisplayedName { get; set; } public int PositionFromTop { get; set; } }

public class AddressInfo
{
    public string UPRN { get; set; }
    public string FlatNameNumber { get; set; }
    public string BuildingNameNumber { get; set; }
    public string Street { get; set; }
    public string Locality { get; set; }
    public string Town { get; set; }
    public string AdministrativeArea { get; set; }
    public string PostCode { get; set; }
    public int NationalityID { get; set; } = 1;
    public string Formatted => string.Join(", ", new[] { FlatNameNumber, BuildingNameNumber, Street, Locality, Town, AdministrativeArea, PostCode }.Where(s => !string.IsNullOrEmpty(s)));
}

public class School
{
    public string ID { get; set; }
    public string SchoolName { get; set; }
    public int LEAID { get; set; }
    public bool Active { get; set; } = true;
    public AddressInfo Address { get; set; }
    public string Telephone { get; set; }
    public string Email { get; set; }
    public string Logo { get; set; }
    public Dictionary<string, string> Settings { get; set; } = new();
    public List<string> DisabledPages { get; set; } = new();
    public SchoolCalendar Calendar { get; set; } = new();
    public List<Option> Options { get; set; } = new();
    public List<Document> Documents { get; set; } = new();
    public List<ConsentType> ConsentTypes { get; set; } = new();
    public List<Staff> Staff { get; set; } = new();
    public List<Announcement> Announcements { get; set; } = new();
    public List<Product> Products { get; set; } = new();
    public List<Club> Clubs { get; set; } = new();
    public DinnerSetup Dinner { get; set; } = new();
    public List<ParentsEvening> ParentsEvenings { get; set; } = new();
    public List<CustomField> CustomFields { get; set; } = new();
}

public class Contact
{
    public int ID { get; set; }
    public string SchoolID { get; set; }
    public string Title { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string PasswordHash { get; set; }
    public string Telephone { get; set; }
    public string Photo { get; set; }
    /// <summary>UPRN of the home address in the postcode table.</summary>
    public string Home { get; set; }
    public List<int> Pupils { get; set; } = new();
    public string FullName => $"{Title} {FirstName} {LastName}".Trim();
}

public class Pupil
{
    public int ID { get; set; }
    public string SchoolID { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string PreferredFirstName { get; set; }
    public string DateOfBirth { get; set; }
    public string Gender { get; set; }
    public string TutorGroup { get; set; }
    public int YearGroupID { get; set; }
    public string StudentGroups { get; set; }
    public bool ShowDinnerMoney { get; set; }
    public string Photo { get; set; }
    public string Upn { get; set; }
    /// <summary>In the school's admission groups: the app shows the admissions form.</summary>
    public bool Admission { get; set; }
    public List<SenEntry> Sen { get; set; } = new();
    public PupilRecords Records { get; set; } = new();
    public string PreferredFullName => $"{PreferredFirstName ?? FirstName} {LastName}";
    public int Age(DateTime today)
    {
        var dob = DateTime.Parse(DateOfBirth);
        var age = today.Year - dob.Year;
        return dob.AddYears(age) > today ? age - 1 : age;
    }
}

public class SchoolState
{
    public SchoolState(Seed seed)
    {
        Seed = seed;
        MinimumAppVersion = seed.MinimumAppVersion;
        Messages = seed.Messages;
        foreach (var m in Messages.Where(m => m.Date[0] is '+' or '-' or 'Y'))
        {
            var parts = m.Date.Split(' ');
            m.Date = Dates.Iso(Dates.At(Dates.Resolve(parts[0]), parts.Length > 1 ? parts[1] : null));
        }
        NextId = Math.Max(1000, Messages.Select(m => m.ID).Concat(seed.Orders.Select(o => o.ID)).DefaultIfEmpty().Max());
    }
    public Seed Seed { get; }
    public string MinimumAppVersion { get; set; }
    public ConcurrentDictionary<string, IssuedToken> Tokens { get; } = new();
    public List<UserActivity> Activities { get; } = new();
    public List<DeviceRegistration> Devices { get; } = new();
    public List<SchoolMessage> Messages { get; }
    public Dictionary<(int setup, int pupil), string> OptionChoices { get; } = new();
    public ConcurrentDictionary<string, OptionSession> OptionSessions { get; } = new();
    public Dictionary<(int pupil, int consentType), bool> ConsentAnswers { get; } = new();
    public Dictionary<int, HashSet<int>> AcknowledgedDocuments { get; } = new();
    /// <summary>Data-collection records (personal-details GET shape) saved per person.</summary>
    public Dictionary<(string School, int Person), System.Text.Json.Nodes.JsonObject> PersonRecords { get; } = new();
    public Dictionary<(string School, int Pupil, int Contact), (int Relation, int Priority)> ContactLinks { get; } = new();
    /// <summary>Contacts added on the admissions form: (school, pupil, person id).</summary>
    public List<(string School, int Pupil, int Person)> OtherContacts { get; } = new();
    public Dictionary<(string School, int Person, int Field), string> CustomValues { get; } = new();
    /// <summary>Admission-form sections submitted: 1 pupil details, 2 contact details.</summary>
    public HashSet<(string School, int Pupil, int Section)> AdmissionSubmitted { get; } = new();
    public object Sync { get; } = new();
    public int NextId = 1000;
    /// <summary>The card payment provider's answer: declined unless a test's own code sets this.</summary>
    public bool CardPaymentsSucceed { get; set; }
    public Dictionary<(string school, int contact), int[]> WorldPayReturns { get; } = new();

    public School School(string id) => Seed.Schools.FirstOrDefault(s => s.ID == id);
    public Contact Contact(string schoolId, int id) => Seed.Contacts.FirstOrDefault(c => c.SchoolID == schoolId && c.ID == id);
    public Pupil Pupil(string schoolId, int id) => Seed.Pupils.FirstOrDefault(p => p.SchoolID == schoolId && p.ID == id);
    public IEnumerable<Pupil> PupilsOf(Contact c) => c.Pupils.Select(id => Pupil(c.SchoolID, id)).Where(p => p != null);

    /// <summary>Default settings overlaid with the school's own ones.</summary>
    public Dictionary<string, string> Settings(School school)
    {
        var all = new Dictionary<string, string>(Seed.DefaultSettings);
        foreach (var kv in school.Settings) all[kv.Key] = kv.Value;
        return all;
    }

    public static string HashPassword(string password) =>
        Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(password))).ToLowerInvariant();

    public static SchoolState Load(string path) =>
        new(JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip }));
}

public record IssuedToken(string Token, string Email, string SchoolId, List<(string SchoolId, int ContactId)> Scope, DateTime ExpiresUtc);

public record UserActivity(string SchoolId, int ContactId, int StudentId, string TypeId, string Description, string Source, string DateTime);

public class DeviceRegistration
{
    public int PersonDeviceID { get; set; }
    public string SchoolId { get; set; }
    public int PersonID { get; set; }
    public string UniqueDeviceID { get; set; }
    public string DeviceToken { get; set; }
    public int DeviceTypeID { get; set; }
    public string AppVersion { get; set; }
    public string DeviceVersion { get; set; }
}

public class SchoolMessage
{
    public int ID { get; set; }
    public string SchoolID { get; set; }
    public int SenderID { get; set; }
    public string Sender { get; set; }
    public int RecipientID { get; set; }
    public string Subject { get; set; }
    public string Message { get; set; }
    public string Date { get; set; }
    public bool IsRead { get; set; }
    public int StudentID { get; set; }
    public List<FileItem> Attachments { get; set; } = new();
}

public class OptionSession
{
    public string Key { get; set; }
    public string SchoolId { get; set; }
    public int ContactId { get; set; }
    public int StudentId { get; set; }
    public int SetupID { get; set; }
}
