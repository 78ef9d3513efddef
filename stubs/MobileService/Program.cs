// Stand-in for the bellatia mobile web service: start-up. Listens where --urls says (default
// http://127.0.0.1:5080) and serves the data folder given by --data (default: the data folder beside it). Not the real server.

using MobileService;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
}
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

var data = new ServiceData(builder.Configuration["data"] ?? ServiceData.DefaultFolder());
var config = data.Load();
var app = builder.Build();
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {"HTTP",-13} {context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode}");
});
new Api(data).Map(app);
new UserDirectory(data).Map(app);

Console.WriteLine($"Mobile service stand-in: data folder {data.Folder}: {config.RemarkGroups.Count} remark groups, "
    + $"{config.Codes.Count} codes, {config.Domains.Count} e-mail domains; mails also go to {Path.Combine(data.Folder, "outbox.txt")}");
app.Run();
