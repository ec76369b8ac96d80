// Stands in for the school's web services host: builds the app used by Program.cs and by in-process tests.
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace SchoolServer;

public static class SchoolServerHost
{
    /// <summary>Builds the app; a non-null url overrides the "Urls" setting (port 0 picks a free port).</summary>
    public static WebApplication Build(string[] args = null, string url = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args ?? Array.Empty<string>(),
            ContentRootPath = AppContext.BaseDirectory
        });
        if (url != null)
        {
            builder.WebHost.UseUrls(url);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Warning);
        }
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var seedFile = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["SchoolServer:SeedFile"] ?? "seed.json");
        builder.Services.AddSingleton(SchoolState.Load(seedFile));

        var app = builder.Build();
        app.Use(RewritePath);
        app.UseRouting();
        CoreEndpoints.Map(app);
        AccountEndpoints.Map(app);
        PupilEndpoints.Map(app);
        DataCollectionEndpoints.Map(app);
        MessageEndpoints.Map(app);
        StoreEndpoints.Map(app);
        PaymentEndpoints.Map(app);
        DinnerEndpoints.Map(app);
        ClubEndpoints.Map(app);
        ParentsEveningEndpoints.Map(app);
        return app;
    }

    public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0")
    {
        var app = Build(null, url);
        await app.StartAsync();
        return app;
    }

    /// <summary>Bound address without trailing slash, e.g. http://127.0.0.1:41234.</summary>
    public static string GetAddress(this WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');

    public static SchoolState GetState(this WebApplication app) => app.Services.GetRequiredService<SchoolState>();

    /// <summary>
    /// Collapses doubled slashes, drops the cloud prefix "/nucleus/api" and the per-school base-address
    /// prefix "/schools/{id}" (kept as the request's school).
    /// </summary>
    static Task RewritePath(HttpContext ctx, Func<Task> next)
    {
        var path = ctx.Request.Path.Value ?? "/";
        while (path.Contains("//")) path = path.Replace("//", "/");
        if (path.StartsWith("/nucleus/api", StringComparison.OrdinalIgnoreCase)) path = path.Substring(12);
        if (path.StartsWith("/schools/", StringComparison.OrdinalIgnoreCase))
        {
            var rest = path.Substring(9);
            var cut = rest.IndexOf('/');
            ctx.Items["PathSchool"] = cut < 0 ? rest : rest.Substring(0, cut);
            path = cut < 0 ? "/" : rest.Substring(cut);
        }
        ctx.Request.Path = path.Length == 0 ? "/" : path;
        return next();
    }

    public static string OwnAddress(this HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

    /// <summary>Raw JSON string body, as the services answer plain values ("\"...\""); "+" unescaped, as the app strips the quotes only.</summary>
    public static IResult JsonString(string value) => Results.Content(JsonSerializer.Serialize(value, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }), "application/json");
}
