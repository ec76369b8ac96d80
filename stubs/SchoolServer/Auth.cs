// Stands in for the school server's sign-in: application check, password tokens and bearer-token checks on each call.
using System.Security.Cryptography;
using System.Text.Json;

namespace SchoolServer;

public record Caller(IssuedToken Token, School School, Contact Contact);

public static class Auth
{
    public const string Denied = "Authorization has been denied for this request.";

    public static bool ApplicationOk(IConfiguration config, string id, string secret) =>
        id == config["SchoolServer:ApplicationId"] && secret == config["SchoolServer:ApplicationSecret"];

    /// <summary>
    /// Issues a token for the e-mail at the school when a contact there has this password hash.
    /// The scope lists every contact with the same e-mail and password at active schools, this school's first.
    /// </summary>
    public static IssuedToken Issue(SchoolState state, IConfiguration config, string schoolId, string email, string passwordHash)
    {
        var school = state.School(schoolId);
        if (school == null || !school.Active || string.IsNullOrEmpty(email)) return null;
        bool Matches(Contact c) => string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase)
            && string.Equals(c.PasswordHash, passwordHash, StringComparison.OrdinalIgnoreCase)
            && state.School(c.SchoolID)?.Active == true;
        if (!state.Seed.Contacts.Any(c => c.SchoolID == schoolId && Matches(c))) return null;
        var scope = state.Seed.Contacts.Where(Matches).OrderBy(c => c.SchoolID == schoolId ? 0 : 1)
            .Select(c => (c.SchoolID, c.ID)).ToList();
        var token = new IssuedToken(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
            email, schoolId, scope, DateTime.UtcNow.AddSeconds(config.GetValue("SchoolServer:TokenLifetimeSeconds", 3600)));
        state.Tokens[token.Token] = token;
        return token;
    }

    /// <summary>
    /// Resolves the bearer token, school (SchoolID header, else base-address path, else the token's school)
    /// and contact (ContactID header, else the first of the token's contacts at that school).
    /// </summary>
    public static Caller Resolve(HttpContext ctx, SchoolState state)
    {
        var header = ctx.Request.Headers.Authorization.ToString().Trim();
        if (!header.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase)) return null;
        var value = header.Substring(6).Trim();
        if (!state.Tokens.TryGetValue(value, out var token)) return null;
        if (token.ExpiresUtc <= DateTime.UtcNow) { state.Tokens.TryRemove(value, out _); return null; }
        string schoolId = ctx.Request.Headers["SchoolID"].FirstOrDefault();
        if (string.IsNullOrEmpty(schoolId)) schoolId = ctx.Items["PathSchool"] as string;
        if (string.IsNullOrEmpty(schoolId)) schoolId = token.SchoolId;
        int contactId;
        var contactHeader = ctx.Request.Headers["ContactID"].FirstOrDefault();
        if (!string.IsNullOrEmpty(contactHeader))
        {
            if (!int.TryParse(contactHeader, out contactId)) return null;
        }
        else
        {
            var first = token.Scope.FirstOrDefault(s => s.SchoolId == schoolId);
            if (first.SchoolId == null) return null;
            contactId = first.ContactId;
        }
        if (!token.Scope.Contains((schoolId, contactId))) return null;
        var school = state.School(schoolId);
        var contact = state.Contact(schoolId, contactId);
        return school == null || contact == null ? null : new Caller(token, school, contact);
    }

    public static IResult Unauthorized() =>
        Results.Json(new { Message = Denied }, statusCode: StatusCodes.Status401Unauthorized);

    public static Caller Caller(this HttpContext ctx) => (Caller)ctx.Items["Caller"];

    /// <summary>401 when a path's contact id is not the caller's, else null (for "??" chains).</summary>
    public static IResult DenyOther(HttpContext ctx, int uid) => uid == ctx.Caller().Contact.ID ? null : Unauthorized();

    public static RouteGroupBuilder RequireToken(this RouteGroupBuilder group) =>
        group.AddEndpointFilter(async (fc, next) =>
        {
            var ctx = fc.HttpContext;
            var caller = Resolve(ctx, ctx.RequestServices.GetRequiredService<SchoolState>());
            if (caller == null) return Unauthorized();
            ctx.Items["Caller"] = caller;
            return await next(fc);
        });

    /// <summary>Reads a JSON body; property lookups through <see cref="Get"/> ignore case.</summary>
    public static async Task<JsonElement> Body(this HttpContext ctx)
    {
        try { return await JsonSerializer.DeserializeAsync<JsonElement>(ctx.Request.Body); }
        catch (JsonException) { return default; }
    }

    public static string Get(this JsonElement e, string name)
    {
        if (e.ValueKind != JsonValueKind.Object) return null;
        foreach (var p in e.EnumerateObject())
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                return p.Value.ValueKind switch
                {
                    JsonValueKind.String => p.Value.GetString(),
                    JsonValueKind.Null or JsonValueKind.Undefined => null,
                    _ => p.Value.GetRawText()
                };
        return null;
    }

    public static int? GetInt(this JsonElement e, string name) => int.TryParse(e.Get(name), out var v) ? v : null;

    public static decimal GetDec(this JsonElement e, string name) =>
        decimal.TryParse(e.Get(name), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0;

    public static bool GetBool(this JsonElement e, string name) => string.Equals(e.Get(name), "true", StringComparison.OrdinalIgnoreCase);

    /// <summary>Property by name ignoring case; default when absent.</summary>
    public static JsonElement Child(this JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object ? e.EnumerateObject().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value : default;

    /// <summary>A body sent as a bare JSON value ("\"7001\"", 7001) as text.</summary>
    public static string Text(this JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.String => e.GetString(),
        JsonValueKind.Undefined or JsonValueKind.Null => null,
        _ => e.GetRawText()
    };

    /// <summary>Ids from "1,2, 3" (non-numbers skipped).</summary>
    public static List<int> Ids(string csv) =>
        (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(x => int.TryParse(x, out var v) ? v : (int?)null).OfType<int>().ToList();
}
