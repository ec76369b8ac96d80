// Stands in for the school services behind the app's data-collection (admissions) form: personal details of the pupil
// and of the contact and their save, look-ups, postcode finder, special needs, custom fields and other contacts.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SchoolServer;

public static class DataCollectionEndpoints
{
    static readonly JsonSerializerOptions Loose = new() { PropertyNameCaseInsensitive = true, NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString };

    public static void Map(WebApplication app)
    {
        var api = app.MapGroup("/api/v1").RequireToken();

        api.MapGet("/mcas/personDetails/{sid:int}/{uid:int}", (int sid, int uid, HttpContext ctx, SchoolState s) =>
            uid != ctx.Caller().Contact.ID ? Auth.Unauthorized() : View(ctx, s, sid, false));

        api.MapGet("/mcas/personDetails/contact/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => View(ctx, s, sid, true));

        // Pupil or signed-in contact (PersonID set; base64-wrapped by the app) or a new other contact of a pupil (no PersonID, plain JSON).
        api.MapPost("/mcas/personDetails/save", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var b = await ctx.Body();
            var wrapped = b.Get("base64EncodedString");
            JsonObject data;
            try { data = JsonNode.Parse(wrapped != null ? Encoding.UTF8.GetString(Convert.FromBase64String(wrapped)) : b.GetRawText()) as JsonObject; }
            catch (Exception) { return Results.BadRequest(); }
            if (data?["PersonalDetails"] is not JsonObject pd) return Results.BadRequest();
            var school = caller.School;
            var id = Int(pd["PersonID"]);
            var student = id != 0 && id != caller.Contact.ID;
            var pupil = PupilEndpoints.OwnPupil(caller, s, student ? id : Int(data["StudentId"]));
            if ((student && pupil == null) || (id == 0 && (pupil == null || string.IsNullOrWhiteSpace(Str(pd["FirstName"])) || string.IsNullOrWhiteSpace(Str(pd["LastName"])))))
                return Results.BadRequest(new { Message = "Unknown person." });
            lock (s.Sync)
            {
                if (id == 0) s.OtherContacts.Add((school.ID, pupil.ID, id = ++s.NextId));
                var contact = student ? null : id == caller.Contact.ID ? caller.Contact : new Contact { ID = id, SchoolID = school.ID };
                var rec = Record(s, school, id, pupil, contact);
                Apply(s, rec, data, id);
                if (contact != null && pupil != null) s.ContactLinks[(school.ID, pupil.ID, id)] = (Int(data["StudentRelationTypeId"]), Int(data["ContactPriority"]));
                if (contact != null && contact != caller.Contact) rec["IsOtherContact"] = true;
                else if (pupil?.Admission == true && Bool(data["IsSourceAdmissionForm"])) s.AdmissionSubmitted.Add((school.ID, pupil.ID, student ? 1 : 2));
                s.PersonRecords[(school.ID, id)] = rec;
            }
            return Results.Ok();
        });

        api.MapGet("/mcas/personDetails/getothercontacts/{sid:int}", (int sid, HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var school = caller.School;
            if (PupilEndpoints.OwnPupil(caller, s, sid) == null) return Results.NotFound();
            lock (s.Sync)
                return Results.Json(s.Seed.Contacts.Where(c => c.SchoolID == school.ID && c.ID != caller.Contact.ID && c.Pupils.Contains(sid))
                    .Concat(s.OtherContacts.Where(o => o.School == school.ID && o.Pupil == sid).Select(o => new Contact { ID = o.Person, SchoolID = school.ID }))
                    .Select(c =>
                    {
                        var person = Record(s, school, c.ID, null, c)["Person"];
                        var name = string.Join(" ", new[] { "FirstName", "MiddleName", "LastName" }.Select(k => Str(person[k])).Where(x => !string.IsNullOrEmpty(x)));
                        return new { LegalFullName = name, RelationTypeDescription = Describe(s, "relationtypes", Link(s, school.ID, sid, c).Relation), IsCancellable = false };
                    }).ToList());
        });

        // Custom fields of the pupil (sid) or of the contact (sid 0); admission-only ones when admission is "True".
        api.MapGet("/mcas/personDetails/{cid:int}/{sid:int}/userdefinedfields/{admission}", (int cid, int sid, string admission, HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            if (cid != caller.Contact.ID) return Auth.Unauthorized();
            if (sid != 0 && PupilEndpoints.OwnPupil(caller, s, sid) == null) return Results.NotFound();
            var all = string.Equals(admission, "true", StringComparison.OrdinalIgnoreCase);
            lock (s.Sync)
                return Results.Json(caller.School.CustomFields.Where(f => f.Student == (sid != 0) && (all || !f.Admission)).Select(f => new
                {
                    UdfInstanceId = f.ID, f.Title, f.Required, f.FieldType,
                    Value = s.CustomValues.TryGetValue((caller.School.ID, sid != 0 ? sid : cid, f.ID), out var v) ? v : f.Default,
                    LookupData = f.Options.Select(o => new { UserDefinedFieldOptionID = o.ID, UserDefinedFieldText = o.Text }).ToList()
                }).ToList());
        });

        api.MapPost("/mcas/personDetails/savepersonudfs", async (HttpContext ctx, SchoolState s) =>
        {
            var caller = ctx.Caller();
            var b = await ctx.Body();
            var student = b.GetBool("IsStudent");
            var uid = b.GetInt("UserID") ?? 0;
            if (student ? PupilEndpoints.OwnPupil(caller, s, uid) == null : uid != caller.Contact.ID) return Results.BadRequest(new { Message = "Unknown person." });
            var fields = caller.School.CustomFields.Where(f => f.Student == student).Select(f => f.ID).ToHashSet();
            var list = b.Child("UDFInstances") is { ValueKind: JsonValueKind.Array } a ? a.EnumerateArray().ToList() : new List<JsonElement>();
            if (list.Any(v => !fields.Contains(v.GetInt("UdfInstanceId") ?? 0))) return Results.BadRequest(new { Message = "Unknown field." });
            lock (s.Sync)
                foreach (var v in list) s.CustomValues[(caller.School.ID, uid, v.GetInt("UdfInstanceId").Value)] = v.Get("Value") ?? "";
            return Results.Ok();
        });

        api.MapGet("/studentdetails/needs/{sid:int}", (int sid, HttpContext ctx, SchoolState s) => PupilEndpoints.WithPupil(ctx, s, sid, p => new
        {
            Table = p.Sen.Where(e => e.Provision != null).Select(e => new { StudentID = p.ID, e.Provision, StartDate = Day(e.StartDate), EndDate = Day(e.EndDate), ReviewDate = Day(e.ReviewDate) }),
            Table1 = p.Sen.Where(e => e.TypeOfNeed != null).Select(e => new { StudentID = p.ID, e.TypeOfNeed, e.Priority, e.NeedNote, StartDate = Day(e.StartDate), EndDate = Day(e.EndDate) })
        }));

        api.MapGet("/lookup/studentlookup", (SchoolState s) => Results.Json(new
        {
            CountryOfBirth = Table(s, "countries"), Languages = Table(s, "languages"), LanguageTypes = Table(s, "languagetypes"),
            ReligiousAffiliations = Table(s, "religiousaffiliations"), Ethnicities = Table(s, "ethnicities"), RefugeeAsylumSeekerTypes = Table(s, "refugeeasylumseekertypes"),
            GypsyCodes = Table(s, "gypsycodes"), Nationalities = Table(s, "countries"), ServiceChildrenInEducation = Table(s, "servicechildrenineducation")
        }));

        api.MapGet("/lookup/medicallookup", (SchoolState s) => Results.Json(new
        {
            BloodGroups = Table(s, "bloodgroups"), ParamedicalSupportTypes = Table(s, "paramedicalsupporttypes"), Surgeries = Table(s, "surgeries"),
            MedicalConditionTypes = Table(s, "medicalconditiontypes"), MedicalConditions = Table(s, "medicalconditions"), Disabilities = Table(s, "disabilities")
        }));

        api.MapGet("/lookup/addressByPostCode/{postcode}", (string postcode, SchoolState s) =>
        {
            static string Key(string p) => (p ?? "").Replace(" ", "").ToUpperInvariant();
            return Results.Json(s.Seed.Postcodes.Where(a => Key(a.PostCode) == Key(postcode)).Select(a => new
            {
                a.UPRN, a.FlatNameNumber, a.BuildingNameNumber, a.Street, a.Locality, a.Town, a.PostCode, FormattedAddress = a.Formatted
            }).ToList());
        });

        api.MapGet("/lookup/{name}", (string name, SchoolState s) =>
            s.Seed.Lookups.TryGetValue(name.ToLowerInvariant(), out var rows) ? Results.Json(new { Table = rows }) : Results.NotFound());
    }

    /// <summary>The pupil's (or the signed-in contact's) record for the pupil, with the school's visibility settings.</summary>
    static IResult View(HttpContext ctx, SchoolState s, int sid, bool contact)
    {
        var caller = ctx.Caller();
        var p = PupilEndpoints.OwnPupil(caller, s, sid);
        if (p == null) return Results.NotFound();
        var config = CoreEndpoints.Configuration(s, caller.School);
        bool On(string key) => string.Equals(config.GetValueOrDefault(key), "True", StringComparison.OrdinalIgnoreCase);
        var kind = contact ? "MCASContactDetails" : "MCASStudentPersonal";
        lock (s.Sync)
        {
            var rec = Record(s, caller.School, contact ? caller.Contact.ID : p.ID, p, contact ? caller.Contact : null);
            rec["TelephonesVisible"] = On(kind + "TelephoneVisible");
            rec["EmailsVisible"] = On(kind + "EmailVisible");
            rec["AddressesVisible"] = On(contact ? "MCASContactDetailsHomeVisible" : "MCASStudentDetailsHomeVisible");
            rec["LanguagesVisible"] = !contact && On("MCASStudentPersonalLanguageVisible");
            rec["IsSourceAdmissionForm"] = p.Admission;
            rec["StudentId"] = p.ID;
            if (contact)
            {
                var (relation, priority) = Link(s, caller.School.ID, p.ID, caller.Contact);
                rec["StudentRelationTypeId"] = relation;
                rec["ContactPriority"] = priority;
                rec["StudentContactID"] = caller.Contact.ID;
            }
            return Results.Json(rec);
        }
    }

    /// <summary>A copy of the saved record, else of the school's own data for the pupil (c null) or contact.</summary>
    static JsonObject Record(SchoolState s, School school, int id, Pupil p, Contact c)
    {
        if (s.PersonRecords.TryGetValue((school.ID, id), out var saved)) return saved.DeepClone().AsObject();
        var homeUprn = c != null ? c.Home : s.Seed.Contacts.FirstOrDefault(x => x.SchoolID == school.ID && x.Pupils.Contains(p.ID) && x.Home != null)?.Home;
        var home = s.Seed.Postcodes.FirstOrDefault(a => homeUprn != null && a.UPRN == homeUprn);
        var row = id * 10 + 1;
        return JsonSerializer.SerializeToNode(new
        {
            Person = new
            {
                PersonID = id, PrefixID = c == null ? 0 : Id(s, "prefixes", c.Title), Title = c?.Title, FirstName = c == null ? p.FirstName : c.FirstName,
                MiddleName = c == null ? p.MiddleName : null, LastName = c == null ? p.LastName : c.LastName,
                PreferredFirstName = c == null ? p.PreferredFirstName ?? p.FirstName : c.FirstName, PreferredLastName = c == null ? p.LastName : c.LastName,
                FormerLastName = (string)null, DateOfBirth = c == null ? p.DateOfBirth : null, Honours = (string)null,
                Salutation = c?.Title == null ? null : $"{c.Title} {c.LastName}", FormsOfWrittenContactID = c == null ? 0 : 1
            },
            Title = c?.Title, MemberOfArmedForces = false, IsOtherContact = false,
            StudentAdditionalDetails = c != null ? new object() : new
            {
                GenderVal = p.Gender?.Substring(0, 1), GenderText = p.Gender, BirthCountryVal = "1", BirthCountryText = "United Kingdom",
                NationalityVal = "1", NationalityText = "United Kingdom", EmergencyConsentGivenToSchool = "Yes", PreviousSchools = Array.Empty<object>()
            },
            Telephones = c?.Telephone == null ? Array.Empty<object>() : new[] { Phone(s, row, c.Telephone, 2, id, 1) },
            Emails = c?.Email == null ? Array.Empty<object>() : new[] { Email(s, row, c.Email, 1, id, 1) },
            Addresses = home == null ? Array.Empty<object>() : new[] { Address(s, row, home, 1, 1, null) },
            Languages = c != null ? Array.Empty<object>() : new[] { Language(row, 1, "English", 1, "First Language", 1) }
        }).AsObject();
    }

    /// <summary>Maps a posted form (PersonalDetails, Telephones/Emails/Addresses/Languages in the save shapes, StudentDetailsDC) onto the record.</summary>
    static void Apply(SchoolState s, JsonObject rec, JsonObject data, int id)
    {
        var person = rec["Person"].AsObject();
        foreach (var (key, value) in data["PersonalDetails"].AsObject())
            if (key != "PersonID") person[key] = value?.DeepClone();
        if (Str(person["DateOfBirth"])?.StartsWith("0001") == true) person["DateOfBirth"] = null;
        var title = Describe(s, "prefixes", Int(person["PrefixID"]));
        person["Title"] = title;
        rec["Title"] = title;
        rec["MemberOfArmedForces"] = Bool(data["MemberOfArmedForces"]);
        rec["Telephones"] = Rows(data["Telephones"], (t, i) => Phone(s, NewId(s, t["ID"]), Str(t["Telephone"]?["Number"]), Int(t["TelephoneTypeCategory"]), id, i + 1));
        rec["Emails"] = Rows(data["Emails"], (e, i) => Email(s, NewId(s, e["ID"]), Str(e["Email"]?["Address"]), Int(e["EmailType"]), id, i + 1));
        rec["Addresses"] = Rows(data["Addresses"], (a, i) => Address(s, NewId(s, a["ID"]), a["Address"]?.Deserialize<AddressInfo>(Loose) ?? new AddressInfo(),
            Int(a["AddressTypeID"]), i + 1, Str(a["Address"]?["FormattedAddress"])));
        rec["Languages"] = Rows(data["Languages"], (l, i) => Language(NewId(s, l["ID"]), Int(l["LanguageID"]), Str(l["Language"]), Int(l["LanguageTypeID"]), Str(l["LanguageType"]), i + 1));
        if (data["StudentDetailsDC"] is JsonObject details)
        {
            rec["StudentAdditionalDetails"] = details = details.DeepClone().AsObject();
            if (Str(details["CountryArrivalDate"])?.StartsWith("0001") == true) details["CountryArrivalDate"] = null;
        }
    }

    static object Phone(SchoolState s, int id, string number, int type, int person, int order) => new
    {
        TelephoneID = id, ID = id, Number = number, TelephoneTypeCategory = type, TelephoneTypeID = type,
        TelephoneTypeDescription = Describe(s, "telephonetypes", type), PersonID = person, SortOrder = order
    };

    static object Email(SchoolState s, int id, string address, int type, int person, int order) => new
    {
        EmailID = id, ID = id, Address = address, EmailType = type, EmailTypeID = type, EmailTypeDescription = Describe(s, "emailtypes", type), PersonID = person, SortOrder = order
    };

    static object Address(SchoolState s, int id, AddressInfo a, int type, int order, string formatted) => new
    {
        AddressID = id, ID = id, AddressTypeID = type, AddressTypeDescription = Describe(s, "addresstypes", type), a.FlatNameNumber, a.BuildingNameNumber,
        a.Street, a.Locality, a.Town, a.PostCode, a.UPRN, FormattedAddress = string.IsNullOrEmpty(formatted) ? a.Formatted : formatted, a.NationalityID, SortOrder = order
    };

    static object Language(int id, int language, string name, int type, string typeName, int order) => new
    {
        ID = id, LanguageID = language, Language = name, LanguageTypeID = type, LanguageType = typeName, SortOrder = order
    };

    /// <summary>Relation type and priority of a contact for a pupil: as saved, else Father for "Mr" (Mother otherwise) and the seed order.</summary>
    static (int Relation, int Priority) Link(SchoolState s, string school, int pupil, Contact c) =>
        s.ContactLinks.TryGetValue((school, pupil, c.ID), out var link) ? link
            : (c.Title == "Mr" ? 2 : 1, s.Seed.Contacts.Where(x => x.SchoolID == school && x.Pupils.Contains(pupil)).ToList().IndexOf(c) + 1);

    static List<Dictionary<string, object>> Table(SchoolState s, string name) => s.Seed.Lookups.GetValueOrDefault(name) ?? new();

    static string Field(Dictionary<string, object> row, string suffix) => row.FirstOrDefault(kv => kv.Key.EndsWith(suffix)).Value?.ToString();

    static string Describe(SchoolState s, string table, int id) => Table(s, table).FirstOrDefault(r => Field(r, "ID") == id.ToString()) is { } row ? Field(row, "Description") : null;

    static int Id(SchoolState s, string table, string description) =>
        int.TryParse(Table(s, table).FirstOrDefault(r => description != null && Field(r, "Description") == description) is { } row ? Field(row, "ID") : null, out var v) ? v : 0;

    static JsonArray Rows(JsonNode list, Func<JsonNode, int, object> map) =>
        new((list as JsonArray ?? new JsonArray()).Where(x => x != null).Select((x, i) => JsonSerializer.SerializeToNode(map(x, i))).ToArray());

    static int NewId(SchoolState s, JsonNode id) => Int(id) is > 0 and var v ? v : ++s.NextId;

    static string Str(JsonNode n) => n?.ToString();

    static int Int(JsonNode n) => int.TryParse(Str(n), out var v) ? v : 0;

    static bool Bool(JsonNode n) => bool.TryParse(Str(n), out var v) && v;

    static string Day(string d) => string.IsNullOrEmpty(d) ? null : Dates.Iso(Dates.Resolve(d));
}
