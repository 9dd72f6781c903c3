// Stand-in for the salon's SysaNix back end: answers the XML commands of WebRequests from its own state,
// loaded from data.json at start (dates relative to today), and serves each site's custom menu art.
using System.Text.Json;
using SysaNixServer;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true };
var state = JsonSerializer.Deserialize<Backend>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), options).Start();

app.MapPost("/iPhoneSysaNixAccess/GetDataV8.aspx", async (HttpRequest request) =>
{
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    lock (state) return Results.Text(state.Answer(body, $"{request.Scheme}://{request.Host}"), "text/xml");
});

app.MapGet("/sysanix/{siteId}/{file}", (string siteId, string file) =>
{
    var path = Path.Combine(AppContext.BaseDirectory, "art", Path.GetFileName(siteId), Path.GetFileName(file));
    return File.Exists(path) ? Results.File(path, "image/png") : Results.NotFound();
});

app.Run();
