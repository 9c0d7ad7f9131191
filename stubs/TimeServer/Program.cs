// Stand-in for the time-tracking web service that the client talks to: it answers every call the
// client makes, in memory, with one user, two customers and three categories. Not the real service.
using System.Net;

TimeServer.Build(args).Run();

public static class TimeServer
{
    /// <summary>
    /// Builds the server; the tests start it in their own process on a loopback port.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        WebApplication app = WebApplication.Create(args);
        object gate = new();
        Dictionary<string, string> users = new() { ["anna@example.com"] = "geheim" };
        Category[] categories = { new(1, "Urlaub", false), new(2, "Entwicklung", true), new(3, "Besprechung", true) };
        Customer[] customers =
        {
            new(1, "Müller GmbH", new Project[] { new(1, "Webshop"), new(2, "Intranet") }),
            new(2, "Schulz AG", new Project[] { new(3, "Buchhaltung"), new(4, "Wartung") }),
        };
        Dictionary<string, string> tokens = new(), loginTokens = new();
        Dictionary<string, List<Entry>> entries = users.Keys.ToDictionary(email => email, email => new List<Entry>());
        int nextId = 1;

        IResult Error(int errorcode, string errorMessage) => Results.Json(new { errorcode, errorMessage }, statusCode: errorcode == 305 ? 409 : 401);
        string Email(HttpContext context) => (string)context.Items["email"]!;
        Entry? Running(HttpContext context) => entries[Email(context)].FirstOrDefault(entry => entry.EndDateTime == null);

        app.MapGet("/", () => Results.Content("<html><body><h1>Zeiterfassung</h1><p>Nicht angemeldet.</p></body></html>", "text/html; charset=utf-8"));
        app.MapGet("/token/{loginToken}", (string loginToken) =>
        {
            lock (gate) return loginTokens.Remove(loginToken, out string? email)
                ? Results.Content($"<html><body><h1>Zeiterfassung</h1><p>Angemeldet als {WebUtility.HtmlEncode(email)}</p></body></html>", "text/html; charset=utf-8")
                : Results.NotFound();
        });
        app.MapPost("/api/auth", (LoginData login) =>
        {
            lock (gate)
            {
                if (login.Email == null || !users.TryGetValue(login.Email, out string? password) || password != login.Password)
                {
                    return Error(101, "E-Mail-Adresse oder Passwort ist falsch.");
                }

                string token = Guid.NewGuid().ToString("N");
                tokens[token] = login.Email;
                return Results.Json(new { token });
            }
        });

        // Every other api call runs as the user of its bearer token, else it answers error 100.
        RouteGroupBuilder api = app.MapGroup("/api").AddEndpointFilter((context, next) =>
        {
            string header = context.HttpContext.Request.Headers.Authorization.ToString();
            lock (gate)
            {
                if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header[7..], out string? email))
                {
                    return ValueTask.FromResult<object?>(Error(100, "Bitte melden Sie sich an."));
                }

                context.HttpContext.Items["email"] = email;
            }
            return next(context);
        });
        api.MapGet("customer", () => customers);
        api.MapGet("category", () => categories);
        api.MapGet("loginToken", (HttpContext context) =>
        {
            string loginToken = Guid.NewGuid().ToString("N");
            lock (gate) loginTokens[loginToken] = Email(context);
            return new { loginToken };
        });
        api.MapGet("activeTimeEntry", (HttpContext context) =>
        {
            lock (gate) return (object?)Running(context) ?? new { };
        });
        api.MapPost("start", (HttpContext context, TimeEntryRequest request) =>
        {
            lock (gate)
            {
                if (Running(context) != null)
                {
                    return Error(305, "Es läuft bereits eine Zeiterfassung.");
                }

                Entry entry = new() { Id = nextId++, StartDateTime = DateTimeOffset.Now };
                entry.Apply(request);
                entries[Email(context)].Add(entry);
                return Results.Json(entry);
            }
        });
        api.MapPost("stop", (HttpContext context, TimeEntryRequest request) =>
        {
            lock (gate)
            {
                Entry? entry = Running(context);
                if (entry == null)
                {
                    return Error(305, "Es läuft keine Zeiterfassung.");
                }

                entry.Apply(request);
                entry.EndDateTime = DateTimeOffset.Now;
                return Results.Json(entry);
            }
        });
        api.MapPost("update", (HttpContext context, TimeEntryRequest request) =>
        {
            lock (gate)
            {
                Entry? entry = Running(context);
                if (entry == null || entry.Id != request.TimeEntryId)
                {
                    return Error(305, "Die laufende Zeiterfassung wurde inzwischen geändert.");
                }

                entry.Apply(request);
                return Results.Json(entry);
            }
        });
        api.MapGet("timeEntry", (HttpContext context) =>
        {
            lock (gate) return entries[Email(context)].OrderByDescending(entry => entry.Id).Select(entry => new
            {
                entry.Id,
                CategoryName = categories.FirstOrDefault(category => category.Id == entry.CategoryId)?.Name,
                ProjectName = customers.SelectMany(customer => customer.Projects).FirstOrDefault(project => project.Id == entry.ProjectId)?.Name,
                entry.Description,
                entry.StartDateTime,
                entry.EndDateTime,
            }).ToList();
        });

        return app;
    }
}

record LoginData(string? Email, string? Password);
record Category(int Id, string Name, bool Stopable);
record Project(int Id, string Name);
record Customer(int Id, string Name, Project[] Projects);
record TimeEntryRequest(int CategoryId, int? ProjectId, string? Description, int? TimeEntryId);

class Entry
{
    public int Id { get; set; }
    public int CategoryId { get; set; }
    public int? ProjectId { get; set; }
    public string? Description { get; set; }
    public DateTimeOffset StartDateTime { get; set; }
    public DateTimeOffset? EndDateTime { get; set; }

    public void Apply(TimeEntryRequest request)
    {
        CategoryId = request.CategoryId;
        ProjectId = request.ProjectId;
        Description = request.Description;
    }
}
