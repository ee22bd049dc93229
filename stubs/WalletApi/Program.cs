// Stand-in for the IxneLio wallet web API: users, SMS codes, sessions and tickets in memory, seeded from seed.json.
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;

namespace WalletApi;

public class User
{
    public int ApplicationUserId { get; set; }
    public int ApplicationTokenId { get; set; }
    public string PhoneNumber { get; set; }
    public string Password { get; set; }
    public string Name { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string City { get; set; }
    public string DeviceAddress { get; set; }
    public int DeviceOSTypeId { get; set; }
    public DateTime LastLogin { get; set; }
    public bool IsEnabled { get; set; } = true;
    public string Address { get; set; }
    public string ZipCode { get; set; }
    public string Country { get; set; }
}

// The ticket as the app reads it. Status: 2 Valid, 4 Used, 6 UsedAlt, 12 Cancelled.
// Transfer: 1 Available, 3 InTransfer, 4 Transferred, 5 Refused, 6 Pending.
public record Ticket
{
    public int TicketId { get; set; }
    public int TicketStatusId { get; set; } = 2;
    public int TicketTransferStatusId { get; set; } = 1;
    public string EventName { get; set; }
    public string Location { get; set; }
    public string LocationAddress { get; set; }
    public string DateAndTime { get; set; }
    public string TicketTypeDescription { get; set; }
    public decimal NetPrice { get; set; }
    public decimal PresalePrice { get; set; }
    public decimal TotalPrice { get; set; }
    public string MediaUrl { get; set; }
    public bool HasImage { get; set; }
    public string BarCode { get; set; }
    public bool HasSeatMap { get; set; }
    public string SeatMapUrl { get; set; }
    public string SmartCardSerialNumber { get; set; }
    public string TicketNumber { get; set; }
    public string SystemId { get; set; }
    public string FiscalSign { get; set; }
    public string EmissionDate { get; set; }
}

// A ticket held by a user (Owner = phone number); PeerId = the other copy of a transfer.
public class Held
{
    public string Owner { get; set; }
    public DateTime EventEnd { get; set; }
    public int? PeerId { get; set; }
    public Ticket Ticket { get; set; }
    public bool Over => EventEnd < DateTime.Now;
}

public class Store
{
    public List<User> Users { get; set; } = new();
    public List<Held> Tickets { get; set; } = new();
    public Dictionary<int, (string Phone, string Code)> Codes = new();
    public Dictionary<string, User> Sessions = new();
    public int NextTokenId = 1000, NextTicketId;

    public User UserByPhone(string phone) => Users.FirstOrDefault(u => Norm(u.PhoneNumber) == Norm(phone));
    public Held Find(User u, int id) => Tickets.FirstOrDefault(h => h.Ticket.TicketId == id && h.Owner == Norm(u.PhoneNumber));
    public Held Peer(Held h) => Tickets.FirstOrDefault(p => p.Ticket.TicketId == h.PeerId);

    // Spaces and a leading +39 do not count.
    public static string Norm(string phone)
    {
        var s = string.Concat((phone ?? "").Where(c => !char.IsWhiteSpace(c)));
        return s.StartsWith("+39") ? s[3..] : s;
    }
}

public record Reply(bool Success, int TotalItems, string ResultDescription, object Data);
public record PhoneBody(string PhoneNumber);
public record AuthorizeBody(int ApplicationTokenId, string PhoneNumber, string Token);
public record LoginBody(string PhoneNumber, string Password);
public record TransferBody(string DestinationPhoneNumber, int TicketId);

public static class WalletServer
{
    public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true, WriteIndented = false };

    public static void Main(string[] args)
    {
        var url = "http://127.0.0.1:5080";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
            else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];
        }
        Start(url.Split(';')[0]).WaitForShutdown();
    }

    // Builds, maps and starts the server on 127.0.0.1 (port from url; 0 = any free port, see app.Urls).
    public static WebApplication Start(string url, string seedPath = null)
    {
        seedPath ??= Path.Combine(Path.GetDirectoryName(typeof(WalletServer).Assembly.Location), "seed.json");
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(seedPath), Json);
        foreach (var h in store.Tickets) h.Owner = Store.Norm(h.Owner);
        store.NextTicketId = store.Tickets.Select(h => h.Ticket.TicketId).DefaultIfEmpty(0).Max() + 1;

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton(store);
        builder.Services.ConfigureHttpJsonOptions(o => { o.SerializerOptions.PropertyNamingPolicy = null; o.SerializerOptions.PropertyNameCaseInsensitive = true; });
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, new Uri(url).Port));
        var app = builder.Build();
        Map(app, store);
        app.StartAsync().GetAwaiter().GetResult();
        Console.WriteLine($"WalletApi listening on {string.Join(", ", app.Urls)}/mobilewallet/");
        return app;
    }

    static IResult Ok(HttpContext ctx, object data = null, int count = -1)
    {
        ctx.Items["result"] = "ok";
        return Results.Json(new Reply(true, count >= 0 ? count : data == null ? 0 : 1, null, data), Json);
    }

    static IResult Fail(HttpContext ctx, string why)
    {
        ctx.Items["result"] = "fail: " + why;
        return Results.Json(new Reply(false, 0, why, null), Json);
    }

    static void Map(WebApplication app, Store store)
    {
        app.Use(async (ctx, next) =>
        {
            await next();
            Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode} {ctx.Items["result"]}");
        });

        var api = app.MapGroup("/mobilewallet");

        api.MapPost("/verifyphonenumber", (HttpContext ctx, PhoneBody b) =>
        {
            lock (store)
            {
                var phone = Store.Norm(b?.PhoneNumber);
                if (phone.Length < 6 || !phone.All(char.IsDigit)) return Fail(ctx, "Numero di telefono non valido");
                var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
                var id = store.NextTokenId++;
                store.Codes[id] = (phone, code);
                Console.WriteLine($"SMS to {phone}: {code}");
                return Ok(ctx, new { ApplicationTokenId = id });
            }
        });

        api.MapPost("/authorizeuser", (HttpContext ctx, AuthorizeBody b) =>
        {
            lock (store)
            {
                var phone = Store.Norm(b?.PhoneNumber);
                if (b == null || !store.Codes.TryGetValue(b.ApplicationTokenId, out var sent) || sent.Phone != phone || sent.Code != b.Token?.Trim())
                    return Fail(ctx, "Numero o codice errati");
                store.Codes.Remove(b.ApplicationTokenId);
                var user = store.UserByPhone(phone);
                if (user == null)
                {
                    user = new User { ApplicationUserId = store.Users.Select(u => u.ApplicationUserId).DefaultIfEmpty(0).Max() + 1, PhoneNumber = phone };
                    store.Users.Add(user);
                }
                user.ApplicationTokenId = b.ApplicationTokenId;
                user.Password = sent.Code;
                return Ok(ctx, new { Password = sent.Code });
            }
        });

        api.MapPost("/authenticateuser", (HttpContext ctx, LoginBody b) =>
        {
            lock (store)
            {
                var user = store.UserByPhone(b?.PhoneNumber);
                if (user == null || string.IsNullOrEmpty(b.Password) || user.Password != b.Password)
                    return Fail(ctx, "Numero di telefono o password errati");
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                store.Sessions[token] = user;
                user.LastLogin = DateTime.Now;
                return Ok(ctx, new { ApplicationUser = user, SecurityToken = token });
            }
        });

        // Everything below needs a known WalletUserToken, else 401.
        var auth = api.MapGroup("").AddEndpointFilter(async (fc, next) =>
        {
            var ctx = fc.HttpContext;
            lock (store)
            {
                if (!store.Sessions.TryGetValue(ctx.Request.Headers["WalletUserToken"].ToString(), out var user))
                {
                    ctx.Items["result"] = "unknown WalletUserToken";
                    return Results.StatusCode(401);
                }
                ctx.Items["user"] = user;
            }
            return await next(fc);
        });
        static User Caller(HttpContext ctx) => (User)ctx.Items["user"];

        auth.MapPut("/updateUser", (HttpContext ctx, User b) =>
        {
            lock (store)
            {
                var u = Caller(ctx);
                if (b == null) return Fail(ctx, "Dati mancanti");
                if (!string.IsNullOrEmpty(b.Password)) u.Password = b.Password;
                (u.Name, u.LastName, u.Email, u.Address, u.Country, u.City, u.ZipCode) = (b.Name, b.LastName, b.Email, b.Address, b.Country, b.City, b.ZipCode);
                (u.DeviceAddress, u.DeviceOSTypeId) = (b.DeviceAddress, b.DeviceOSTypeId);
                return Ok(ctx);
            }
        });

        auth.MapGet("/getticketlist/{filter}", (HttpContext ctx, string filter) =>
        {
            lock (store)
            {
                var mine = store.Tickets.Where(h => h.Owner == Store.Norm(Caller(ctx).PhoneNumber));
                mine = filter.ToLowerInvariant() switch
                {
                    "all" => mine,
                    "onlyvalid" => mine.Where(h => !h.Over),
                    "onlyexpired" => mine.Where(h => h.Over),
                    _ => null
                };
                if (mine == null) return Fail(ctx, "Filtro sconosciuto");
                var list = mine.Select(h => h.Ticket).ToList();
                return Ok(ctx, list, list.Count);
            }
        });

        auth.MapGet("/getticketdetail/{id:int}", (HttpContext ctx, int id) =>
        {
            lock (store)
            {
                var h = store.Find(Caller(ctx), id);
                return h == null ? Fail(ctx, "Biglietto non trovato") : Ok(ctx, h.Ticket);
            }
        });

        auth.MapPut("/transferticket", (HttpContext ctx, TransferBody b) =>
        {
            lock (store)
            {
                var me = Caller(ctx);
                var h = store.Find(me, b?.TicketId ?? 0);
                if (h == null) return Fail(ctx, "Biglietto non trovato");
                if (h.Ticket.TicketTransferStatusId != 1 || h.Ticket.TicketStatusId != 2 || h.Over)
                    return Fail(ctx, "Biglietto non trasferibile");
                var dest = store.UserByPhone(b.DestinationPhoneNumber);
                if (dest == null || dest == me) return Fail(ctx, "Destinatario sconosciuto");
                var copy = new Held { Owner = Store.Norm(dest.PhoneNumber), EventEnd = h.EventEnd, PeerId = h.Ticket.TicketId,
                    Ticket = h.Ticket with { TicketId = store.NextTicketId++, TicketTransferStatusId = 6 } };
                store.Tickets.Add(copy);
                h.PeerId = copy.Ticket.TicketId;
                h.Ticket.TicketTransferStatusId = 3;
                return Ok(ctx);
            }
        });

        // Moves the caller's copy (state need -> mineTo) and the other copy (peerNeed -> peerTo, or removed when null).
        IResult Move(HttpContext ctx, int id, int need, int peerNeed, int mineTo, int? peerTo)
        {
            lock (store)
            {
                var h = store.Find(Caller(ctx), id);
                if (h == null) return Fail(ctx, "Biglietto non trovato");
                var peer = store.Peer(h);
                if (h.Ticket.TicketTransferStatusId != need || peer?.Ticket.TicketTransferStatusId != peerNeed) return Fail(ctx, "Operazione non consentita in questo stato");
                h.Ticket.TicketTransferStatusId = mineTo;
                if (peerTo is int p) peer.Ticket.TicketTransferStatusId = p; else store.Tickets.Remove(peer);
                return Ok(ctx);
            }
        }
        auth.MapPut("/acceptticket/{id:int}", (HttpContext ctx, int id) => Move(ctx, id, 6, 3, 1, 4));
        auth.MapPut("/refuseticket/{id:int}", (HttpContext ctx, int id) => Move(ctx, id, 6, 3, 5, 1));
        auth.MapPut("/recallticket/{id:int}", (HttpContext ctx, int id) => Move(ctx, id, 3, 6, 1, null));
    }
}
