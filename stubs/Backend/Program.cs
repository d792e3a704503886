// Stand-in for the app's two servers, the Webservice and the notification service: answers computed from data.json and today's date;
// push registrations kept in a JSON file.
using System.Collections;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
if (urls.Split(';').Any(u => !u.StartsWith("http://127.0.0.1:")))
{
    Console.Error.WriteLine($"The backend binds http://127.0.0.1 only, not {urls}");
    return 2;
}
builder.WebHost.UseUrls(urls);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null; // PascalCase, as the app's models name them
    o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
});
var app = builder.Build();
var data = Data.Load(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
// Push registrations are kept in one JSON file (--registrations, else under the local application data folder),
// read here and written at each change, so a restarted server still knows them, as a real one does.
var regsFile = builder.Configuration["registrations"]
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Abfallkalender", "server-registrations.json");
var regs = File.Exists(regsFile) ? JsonSerializer.Deserialize<List<Registration>>(File.ReadAllText(regsFile), Registration.Json)! : [];
var testNotifications = new List<string>();
string[] address = ["streetName", "houseNumberStart", "houseNumberStartExtra", "houseNumberEnd", "houseNumberEndExtra"];

var web = app.MapGroup("/BmsAbfallkalenderBrivotec/Webservice");
web.MapGet("/GetAllStreets", (HttpRequest r) =>
    Answer(r, data.Streets.OrderBy(s => s.Name).Select(s => new { s.Name }).ToList()));
web.MapGet("/GetHouseNumbersByStreetName", (HttpRequest r) => Query(r, ["streetName"], q =>
    Answer(r, data.Streets.Where(s => Data.Same(s.Name, q[0])).SelectMany(s => s.Numbers).Select(Number.Parse).Select(n => new
    {
        HouseNumberStart = n.Start, HouseNumberStartExtra = Null(n.Extra), HouseNumberEnd = Null(n.End), HouseNumberEndExtra = Null(n.EndExtra),
        DisplayNumber = n.End == "" ? n.Start + n.Extra : $"{n.Start}{n.Extra} - {n.End}{n.EndExtra}",
    }).ToList())));
web.MapGet("/GetAllWasteTypesFromLocation", (HttpRequest r) => Query(r, address, q =>
    Answer(r, data.PickupsAt(q).Select(p => new { ID = p.Kind.Id, p.Kind.Name }).ToList())));
web.MapGet("/GetEmptyingsByStreetNameAndNumber", (HttpRequest r) => Query(r, address, q =>
{
    var today = Today();
    var all = data.PickupsAt(q).SelectMany(p => p.Dates(today).Select((d, i) => new
    {
        BmsWasteTypeId = p.Kind.Id, BmsWasteTypeName = p.Kind.Name, Deadline = d, Size = p.Bin, SizeName = p.BinText,
        p.Cycle, CycleAsText = p.CycleText, EmptyingCount = i + 1, EmptyingCountCycle = 52 / p.Cycle,
    })).OrderBy(a => a.Deadline).ThenBy(a => a.BmsWasteTypeId).ToList();
    return Answer(r, all);
}));
web.MapGet("/GetNextEmptyingsFromLocation", (HttpRequest r) => Query(r, address, q =>
{
    var today = Today();
    return Answer(r, data.PickupsAt(q).Select(p => new
    {
        ID = p.Kind.Id, p.Kind.Name, ExecutionDate = p.Dates(today).First(), BinSize = p.BinText, Cycle = p.CycleText,
    }).OrderBy(n => n.ExecutionDate).ThenBy(n => n.ID).ToList());
}));
web.MapGet("/GetAllPointObjectTypes", (HttpRequest r) =>
    Answer(r, data.PointTypes.Select(t => new { ID = t.Id, AppDisplayName = t.Name }).ToList()));
web.MapGet("/GetAllPointObjects", (HttpRequest r) => Answer(r, data.Points.Select(p => new
{
    ID = p.Id, AppDisplayName = p.Name, p.Lat, p.Lon, BmsPointObjectTypeId = p.Type,
    BmsPointObjectTypeName = data.PointTypes.First(t => t.Id == p.Type).Name, p.Remark,
}).ToList()));
web.MapGet("/GetAllWasteAbcTypes", (HttpRequest r) =>
    Answer(r, data.WasteAbc.OrderBy(e => e.Name).Select(e => new { ID = e.Id, e.Name, Text = e.Remark }).ToList()));
web.MapGet("/GetWasteAbcTypeById", (HttpRequest r) => Query(r, ["wasteAbcTypeId"], q =>
{
    if (!int.TryParse(q[0], out var id)) return Answer(r, null, status: 400);
    var e = data.WasteAbc.FirstOrDefault(e => e.Id == id);
    return e == null ? Answer(r, null, status: 404) : Answer(r, new
    {
        ID = e.Id, e.Name, e.Remark,
        WasteAbcDisposalViewModelList = e.Disposals.Select(d => new { d.Name, d.Link }).ToList(),
    });
}));

var main = app.MapGroup("/BmsAbfallkalenderNotificationWebservice/Main");
main.MapPost("/InsertDeviceTokenFromApp", (HttpRequest r) => Body<DeviceTokenModel>(r, m => Insert(r, m, false)));
main.MapPost("/InsertDeviceTokenFromAppMultiAddress", (HttpRequest r) => Body<DeviceTokenModel>(r, m => Insert(r, m, true)));
main.MapPost("/UpdateDeviceTokenMultiAddress", (HttpRequest r) => Body<TokenSwapModel>(r, m => Swap(r, m)));
main.MapGet("/GetGenericDeviceTokenFromUniqueId", (HttpRequest r) => ById(r, reg => reg == null ? Answer(r, null, status: 404) : Answer(r, new
{
    reg.AppId, reg.Os, reg.Days, reg.DeviceToken, reg.EnableNotification, BmsLocationId = reg.LocationId,
    reg.UniqueUserId, DeviceTokenWasteTypes = reg.WasteTypeNames,
})));
main.MapGet("/DeleteTokenByUniqueUserId", (HttpRequest r) => ById(r, reg => Answer(r, Saved(reg != null && regs.Remove(reg)))));
main.MapPost("/DeleteTokenLocationsByTokenAndAddressMultiAddress", (HttpRequest r) => Body<DeviceTokenModel>(r, m =>
{
    lock (regs) return Answer(r, Saved(regs.RemoveAll(x => x.DeviceToken == m.DeviceToken && x.Is(m.StreetName, m.HouseNumber)) > 0), Show(m));
}));
main.MapGet("/DeleteAllTokenLocationsByTokenMultiAddress", (HttpRequest r) => Query(r, ["DeviceToken"], q =>
{
    lock (regs) return Answer(r, Saved(q[0] != "" && regs.RemoveAll(x => x.DeviceToken == q[0]) > 0));
}));
main.MapGet("/SendOneTESTNotificationsMultiAddresses", (HttpRequest r) => Query(r, ["DeviceToken", "Message", "AppId"], q =>
{
    lock (regs)
    {
        if (q[0] == "" || !regs.Any(x => x.DeviceToken == q[0])) return Answer(r, false);
        testNotifications.Add(q[1]);
        return Answer(r, true, $"{Asked(r)} (test notification #{testNotifications.Count}, to be pushed by the host)");
    }
}));
app.MapFallback((HttpRequest r) => Answer(r, null, status: 404));
app.Run();
return 0;

IResult Insert(HttpRequest r, DeviceTokenModel m, bool multi)
{
    if (string.IsNullOrWhiteSpace(m.DeviceToken) || string.IsNullOrWhiteSpace(m.StreetName) || string.IsNullOrWhiteSpace(m.HouseNumber))
        return Answer(r, null, Show(m), 400);
    var location = data.LocationId(m.StreetName, m.HouseNumber);
    if (location == 0) return Answer(r, null, Show(m) + " (unknown address)");
    lock (regs)
    {
        // One registration per device (single) or per device and address (multi); a repeated insert replaces it.
        var replaced = regs.RemoveAll(x => x.DeviceToken == m.DeviceToken && (!multi || x.Is(m.StreetName, m.HouseNumber)));
        var reg = new Registration
        {
            DeviceToken = m.DeviceToken, AppId = m.AppId ?? "", Os = m.Os ?? "", StreetName = m.StreetName, HouseNumber = m.HouseNumber,
            LocationId = location, Days = m.Days, NotificationTime = m.NotificationTime, WasteTypeNames = m.WasteTypeNames ?? [],
        };
        regs.Add(reg);
        Saved(true);
        return Answer(r, reg.UniqueUserId, $"{Show(m)} (replaced {replaced}, {regs.Count} held)");
    }
}

IResult Swap(HttpRequest r, TokenSwapModel m)
{
    if (string.IsNullOrEmpty(m.OldDeviceToken) || string.IsNullOrEmpty(m.NewDeviceToken)) return Answer(r, null, Show(m), 400);
    lock (regs)
    {
        var found = regs.Where(x => x.DeviceToken == m.OldDeviceToken).ToList();
        found.ForEach(x => x.DeviceToken = m.NewDeviceToken);
        return Answer(r, Saved(found.Count > 0), Show(m));
    }
}

IResult ById(HttpRequest r, Func<Registration?, IResult> act) => Query(r, ["uniqueUserId"], q =>
{
    if (!Guid.TryParse(q[0], out var id)) return Answer(r, null, status: 400);
    lock (regs) return act(regs.FirstOrDefault(x => x.UniqueUserId == id));
});

// Writes the registrations to their file when they changed (called under the lock); returns whether they did.
bool Saved(bool changed)
{
    if (changed)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(regsFile))!);
        File.WriteAllText(regsFile, JsonSerializer.Serialize(regs, Registration.Json));
    }
    return changed;
}

static DateTime Today() => DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
static string? Null(string s) => s == "" ? null : s;
static string Asked(HttpRequest r) => Uri.UnescapeDataString(r.QueryString.Value ?? "");
static string Show(object? o) => JsonSerializer.Serialize(o, Data.LogJson);

static IResult Query(HttpRequest r, string[] names, Func<string[], IResult> answer) =>
    names.All(r.Query.ContainsKey) ? answer(names.Select(n => r.Query[n].ToString().Trim()).ToArray()) : Answer(r, null, status: 400);

static async Task<IResult> Body<T>(HttpRequest r, Func<T, IResult> answer) where T : class
{
    T? m = null;
    try { m = await r.ReadFromJsonAsync<T>(); } catch (Exception e) when (e is JsonException or InvalidOperationException) { }
    return m == null ? Answer(r, null, "<no JSON body>", 400) : answer(m);
}

// Logs one line per call: what came in, what went out.
static IResult Answer(HttpRequest r, object? answer, string? input = null, int status = 200)
{
    input ??= Asked(r);
    var said = status != 200 ? status.ToString() : answer is ICollection c ? $"{c.Count} items" : Show(answer);
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {r.Method} {r.Path} {input} -> {said}");
    return status != 200 ? Results.StatusCode(status) : answer == null ? Results.Content("null", "application/json") : Results.Json(answer);
}

record DeviceTokenModel(string? StreetName, string? HouseNumber, string? Os, string? DeviceToken, int Days, int NotificationTime, string? AppId, string[]? WasteTypeNames);
record TokenSwapModel(string? OldDeviceToken, string? NewDeviceToken);

class Registration
{
    public static readonly JsonSerializerOptions Json = new() { IncludeFields = true, WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public Guid UniqueUserId { get; init; } = Guid.NewGuid();
    public string DeviceToken = "", AppId = "", Os = "", StreetName = "", HouseNumber = "";
    public int LocationId, Days, NotificationTime;
    public bool EnableNotification = true;
    public string[] WasteTypeNames = [];
    public bool Is(string? street, string? number) => Data.Same(StreetName, street) && Data.Same(HouseNumber.Replace(" ", ""), number?.Replace(" ", ""));
}

// A house number of data.json or of a registration: "7", "4a", "10b-14", "8a-8d".
record Number(string Start, string Extra, string End, string EndExtra)
{
    static readonly Regex Pattern = new(@"^\s*(\d+)\s*([a-zA-Z]*)\s*(?:-\s*(\d+)\s*([a-zA-Z]*))?\s*$");
    public static Number? TryParse(string? s) => Pattern.Match(s ?? "") is { Success: true } m ? new(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value) : null;
    public static Number Parse(string s) => TryParse(s) ?? throw new FormatException($"data.json: house number '{s}'");
    // An empty end matches on the start alone, so a range is also found by its first number.
    public bool Matches(string start, string extra, string end, string endExtra) =>
        Data.Same(Start, start) && Data.Same(Extra, extra) && (end == "" || Data.Same(End, end) && Data.Same(EndExtra, endExtra));
}

record WasteType(int Id, string Name);
record Street(string Name, List<string> Numbers, List<Pickup> Pickups);
record PointType(int Id, string Name);
record Point(int Id, int Type, string Name, double Lat, double Lon, string? Remark);
record Disposal(string Name, string? Link);
record AbcEntry(int Id, string Name, string Remark, List<Disposal> Disposals);

record Pickup(string Type, string Weekday, int Cycle, int Bin, int WeekOffset)
{
    static readonly string[] Weekdays = ["Sonntag", "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag"];
    static readonly DateTime Epoch = new(2024, 1, 1); // a Monday; weeks of a cycle are counted from it
    public WasteType Kind { get; set; } = null!;
    public string BinText => $"{Bin} l";
    public string CycleText => Cycle switch { 1 => "wöchentlich", 2 => "14-täglich", _ => $"{Cycle}-wöchentlich" };
    public bool Valid => Array.IndexOf(Weekdays, Weekday) >= 0 && Cycle >= 1 && WeekOffset >= 0 && WeekOffset < Cycle;

    // The pickups of one year from today: the weekday, in the weeks of the cycle that WeekOffset picks.
    public IEnumerable<DateTime> Dates(DateTime from)
    {
        for (var d = from; d < from.AddDays(365); d = d.AddDays(1))
            if ((int)d.DayOfWeek == Array.IndexOf(Weekdays, Weekday) && (d - Epoch).Days / 7 % Cycle == WeekOffset)
                yield return d;
    }
}

record Data(List<WasteType> WasteTypes, List<Street> Streets, List<PointType> PointTypes, List<Point> Points, List<AbcEntry> WasteAbc)
{
    public static readonly JsonSerializerOptions LogJson = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static bool Same(string? a, string? b) => string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

    public static Data Load(string path)
    {
        var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        foreach (var p in data.Streets.SelectMany(s => s.Pickups))
        {
            p.Kind = data.WasteTypes.FirstOrDefault(t => t.Name == p.Type) ?? throw new FormatException($"data.json: waste type '{p.Type}'");
            if (!p.Valid) throw new FormatException($"data.json: pickup {p}");
        }
        data.Streets.SelectMany(s => s.Numbers).ToList().ForEach(n => Number.Parse(n));
        return data;
    }

    // Location id of street and house number (the app sends "10b-14" in registrations), 0 if unknown.
    public int LocationId(string street, string number) =>
        Number.TryParse(number) is { } n ? Find([street, n.Start, n.Extra, n.End, n.EndExtra]).Id : 0;

    // q: streetName, houseNumberStart, houseNumberStartExtra, houseNumberEnd, houseNumberEndExtra.
    public (Street? Street, int Id) Find(string[] q)
    {
        for (var s = 0; s < Streets.Count; s++)
            for (var n = 0; n < Streets[s].Numbers.Count; n++)
                if (Same(Streets[s].Name, q[0]) && Number.Parse(Streets[s].Numbers[n]).Matches(q[1], q[2], q[3], q[4]))
                    return (Streets[s], (s + 1) * 100 + n + 1);
        return (null, 0);
    }

    public IEnumerable<Pickup> PickupsAt(string[] q) => (Find(q).Street?.Pickups ?? []).OrderBy(p => p.Kind.Id);
}
