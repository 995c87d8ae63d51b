// Stands in for the app's web service at http://rennotro.example/ and http://service.example/, replaced for running here; listens on 127.0.0.1 only.
using System.Diagnostics;
using System.Text;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
string urls = builder.Configuration["urls"];
if (string.IsNullOrEmpty(urls))
{
    urls = "http://127.0.0.1:5080";
}
builder.WebHost.UseUrls(urls);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

string dataFolder = Path.GetFullPath(Environment.GetEnvironmentVariable("WEBSERVICE_DATA") ?? "webservice-data");
foreach (string folder in new[] { "sessions", "live", "outbox" })
{
    Directory.CreateDirectory(Path.Combine(dataFolder, folder));
}
object fileLock = new object();
int mailCounter = 0;

WebApplication app = builder.Build();

// Requests come through the proxy setting with Host rennotro.example or service.example; only the path counts.
app.Use(async (context, next) =>
{
    Console.WriteLine(context.Request.Method + " " + context.Request.Host + context.Request.Path + context.Request.QueryString);
    await next();
});

app.MapPost("/fb.php", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    if (!form.ContainsKey("time") || !form.ContainsKey("name"))
    {
        return "Error: missing session";
    }
    StringBuilder record = new StringBuilder();
    foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> field in form)
    {
        record.Append(field.Key + "=" + field.Value.ToString().Replace("\r", "").Replace("\n", "\\n") + "\n");
    }
    lock (fileLock)
    {
        int id = Directory.GetFiles(Path.Combine(dataFolder, "sessions"), "*.txt")
            .Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f), out int n) ? n : 0)
            .DefaultIfEmpty(0).Max() + 1;
        File.WriteAllText(Path.Combine(dataFolder, "sessions", id + ".txt"), record.ToString());
        return id.ToString();
    }
});

app.MapGet("/ltrack.php", (HttpRequest request) =>
{
    string tid = request.Query["tid"].ToString();
    if (!int.TryParse(tid, out int id) || !File.Exists(Path.Combine(dataFolder, "sessions", id + ".txt")))
    {
        return "Error: unknown session";
    }
    string line = string.Join("; ", new[] { "time", "lat", "long", "elapsedTime", "distance", "speed" }.Select(k => k + "=" + request.Query[k]));
    lock (fileLock)
    {
        File.AppendAllText(Path.Combine(dataFolder, "live", id + ".txt"), line + "\n");
    }
    return "0";
});

app.MapPost("/mail.php", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    if (string.IsNullOrWhiteSpace(form["email"]))
    {
        return "Error: no e-mail address";
    }
    StringBuilder mail = new StringBuilder();
    mail.Append("To: " + form["email"] + "\nSubject: " + form["name"] + "\n\n");
    string[] fields = { "name", "activity", "elapsedTime", "distance", "calories", "speed", "pace", "maxspeed", "maxpace", "maxaltitude" };
    foreach (string field in fields)
    {
        mail.Append(field + ": " + form[field] + "\n");
    }
    for (int i = 0; form.ContainsKey("round" + i); i++)
    {
        mail.Append("round " + (i + 1) + ": " + form["round" + i] + "\n");
    }
    mail.Append("route points (lon,lat,alt,acc,time):\n");
    foreach (string point in form["data"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
        mail.Append(point + "\n");
    }
    lock (fileLock)
    {
        string file;
        do
        {
            mailCounter++;
            file = Path.Combine(dataFolder, "outbox", DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + mailCounter + ".eml");
        }
        while (File.Exists(file));
        File.WriteAllText(file, mail.ToString());
    }
    return "0";
});

app.MapGet("/speak/{lang}/{**text}", async (string lang, string text) =>
{
    if (text.EndsWith(".wav"))
    {
        text = text.Substring(0, text.Length - 4);
    }
    lock (fileLock)
    {
        File.AppendAllText(Path.Combine(dataFolder, "speech.log"), lang + ": " + text + "\n");
    }
    string wavFile = Path.GetTempFileName();
    try
    {
        // A leading space keeps a text such as "-5 m" from being read as an option.
        ProcessStartInfo start = new ProcessStartInfo("espeak-ng")
        {
            ArgumentList = { "-v", lang, "-w", wavFile, text.StartsWith("-") ? " " + text : text },
            RedirectStandardError = true,
            RedirectStandardOutput = true
        };
        using Process espeak = Process.Start(start);
        Task<string> output = espeak.StandardOutput.ReadToEndAsync();
        string error = await espeak.StandardError.ReadToEndAsync();
        await espeak.WaitForExitAsync();
        if (espeak.ExitCode != 0 || new FileInfo(wavFile).Length == 0)
        {
            return Results.Text("espeak-ng failed: " + error + await output, statusCode: 500);
        }
        return Results.Bytes(await File.ReadAllBytesAsync(wavFile), "audio/wav");
    }
    catch (Exception ex)
    {
        return Results.Text("espeak-ng failed: " + ex.Message, statusCode: 500);
    }
    finally
    {
        File.Delete(wavFile);
    }
});

app.Run();
