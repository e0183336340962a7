using System;
using System.Collections.Generic;

namespace VELMENIX.Shared.Models.Api;

public enum ApiStatus
{
    Success,
    SessionValid,
    InvalidApiToken,
    LicenseExpired,
    DeviceLimitExceeded,
    LoginFailed,
    NotFound,
    NetworkError,
}

/// <summary>
/// Ret is true when the server answered; Code then says how, and Message says it to the user.
/// </summary>
public class ApiResult<T>
{
    public bool Ret { get; set; }
    public ApiStatus Code { get; set; }
    public string Message { get; set; }
    public T Data { get; set; }
}

public class LoginResult
{
    public DateTime ExpirationDate { get; set; }
    public string Token { get; set; }
}

public class ServerUriResult
{
    public bool Success { get; set; }
    public string ServerUri { get; set; }
    public string Message { get; set; }
}

/// <summary>
/// Data maps each profile number to the count of accounts in it.
/// </summary>
public class ProfileInfoResult
{
    public bool Success { get; set; }
    public Dictionary<int, int> Data { get; set; }
    public string Message { get; set; }
}
