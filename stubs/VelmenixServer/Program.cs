// Stand-in for the portal server (the program's API and web pages at https://portal.example).
// It answers from data.json (or the file named by the "Data" option) and refuses every login and
// every session validation. HTTPS on 127.0.0.1:443 with the PEM certificate and key named by the
// "Cert" and "Key" options. Options come as --Cert=path arguments or as environment variables (Cert, Key, Data).
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using VELMENIX.Shared.Models.Api;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var data = JsonSerializer.Deserialize<PortalData>(File.ReadAllText(config["Data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web)!;
builder.WebHost.ConfigureKestrel(kestrel =>
    kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(X509Certificate2.CreateFromPemFile(config["Cert"]!, config["Key"]))));
var app = builder.Build();

// Software ids start at 1, so 0 means "not given" like null; with neither id nor name the first one answers.
ApiResult<ApiSoftwareDto> FindSoftware(int? softwareId, string? softwareName)
{
    var software = data.Software.FirstOrDefault(s => (softwareId is null or 0 || s.SoftwareId == softwareId) && (softwareName is null || s.DisplayName == softwareName));
    return software is null
        ? new() { Code = ApiStatus.NotFound, Message = "软件不存在" }
        : new() { Ret = true, Code = ApiStatus.Success, Data = software };
}

IResult Page(string title, string text) =>
    Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1><p>{WebUtility.HtmlEncode(text)}</p></body></html>", "text/html; charset=utf-8");

app.MapGet("/api/server", () => new ServerUriResult { Success = true, ServerUri = data.ServerUri });
app.MapGet("/api/software", (int? softwareId, string? softwareName) => FindSoftware(softwareId, softwareName));
app.MapGet("/api/version", (int? softwareId) => FindSoftware(softwareId, null));
app.MapPost("/api/login", (LoginRequest request) =>
    new ApiResult<LoginResult> { Ret = true, Code = ApiStatus.LoginFailed, Message = $"账号 {request.UserName} 登录失败：授权服务器拒绝登录" });
app.MapGet("/api/session", () =>
    new ApiResult<object> { Ret = true, Code = ApiStatus.InvalidApiToken, Message = "会话无效，请重新登录" });
app.MapPost("/api/profileinfo", (Dictionary<int, int> profiles) =>
    new ProfileInfoResult { Success = true, Data = profiles.Keys.ToDictionary(p => p, p => data.Accounts.Count(a => a.Profile == p)) });
app.MapGet("/Home/Register", () => Page("注册", data.Register));
app.MapGet("/Home/Announcement", (int? softwareId) =>
    FindSoftware(softwareId, null).Data is { } software ? Page($"{software.DisplayName} 软件公告", data.Announcement) : Results.NotFound());

app.Run();

record PortalData(string ServerUri, string Announcement, string Register, List<ApiSoftwareDto> Software, List<PortalAccount> Accounts);
record PortalAccount(string UserName, int Profile);
record LoginRequest(string UserName, string Password, int SoftwareId, bool IsForcedLogin);
