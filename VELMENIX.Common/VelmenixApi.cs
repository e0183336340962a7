using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http;
using Flurl.Http.Configuration;
using VELMENIX.Models;
using VELMENIX.Shared.Models.Api;

namespace VELMENIX.Common;

/// <summary>
/// Client of the portal's API. A request that cannot reach the server gives a failed result
/// (Ret or Success false) carrying the error message; the server's own answers pass unchanged.
/// </summary>
public class VelmenixApi
{
    public IFlurlClient Client { get; private set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public string Proxy { get; set; }

    public VelmenixApi(string baseUri)
    {
        Client = new FlurlClient(baseUri);
    }

    public void SetBaseUri(string baseUri)
    {
        Client.BaseUrl = baseUri;
    }

    /// <summary>
    /// Rebuilds Client on the same base address, sending every request through Proxy.
    /// </summary>
    public void InitClient()
    {
        var baseUri = Client.BaseUrl;
        Client.Dispose();
        Client = new FlurlClientBuilder(baseUri)
            .ConfigureInnerHandler(h =>
            {
                h.Proxy = new WebProxy(Proxy);
                h.UseProxy = true;
            })
            .Build();
    }

    public async Task<ServerUriResult> GetServerUri()
    {
        try
        {
            return await Client.Request("api/server").GetJsonAsync<ServerUriResult>();
        }
        catch (FlurlHttpException ex)
        {
            return new ServerUriResult { Message = ex.Message };
        }
    }

    public Task<ApiResult<ApiSoftwareDto>> GetSoftware(int? softwareId, string softwareName, CancellationToken cancellationToken)
    {
        return Send<ApiSoftwareDto>(Client.Request("api/software").SetQueryParams(new { softwareId, softwareName }).GetAsync(cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Logs UserName in to the software; on success the returned token authorises later calls
    /// and the result becomes AppState.License.
    /// </summary>
    public async Task<ApiResult<LoginResult>> LoginToSoftware(int softwareId, bool isForcedLogin, CancellationToken cancellationToken)
    {
        var result = await Send<LoginResult>(Client.Request("api/login").PostJsonAsync(new { UserName, Password, softwareId, isForcedLogin }, cancellationToken: cancellationToken));
        if (result.Ret && result.Code == ApiStatus.Success)
        {
            Client.WithOAuthBearerToken(result.Data.Token);
            AppState.License = result.Data;
        }
        return result;
    }

    public Task<ApiResult<object>> ValidateSession(CancellationToken cancellationToken)
    {
        return Send<object>(Client.Request("api/session").GetAsync(cancellationToken: cancellationToken));
    }

    public Task<ApiResult<ApiSoftwareDto>> CheckVersion(CancellationToken cancellationToken)
    {
        return Send<ApiSoftwareDto>(Client.Request("api/version").SetQueryParam("softwareId", AppState.AppSetting.SoftwareId).GetAsync(cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Asks for the account count of each profile number among the keys of profiles.
    /// </summary>
    public async Task<ProfileInfoResult> get_account_profileinfo_Ex(Dictionary<int, int> profiles, CancellationToken cancellationToken)
    {
        try
        {
            return await Client.Request("api/profileinfo").PostJsonAsync(profiles, cancellationToken: cancellationToken).ReceiveJson<ProfileInfoResult>();
        }
        catch (FlurlHttpException ex)
        {
            return new ProfileInfoResult { Message = ex.Message };
        }
    }

    private static async Task<ApiResult<T>> Send<T>(Task<IFlurlResponse> response)
    {
        try
        {
            return await response.ReceiveJson<ApiResult<T>>();
        }
        catch (FlurlHttpException ex)
        {
            return new ApiResult<T> { Code = ApiStatus.NetworkError, Message = ex.Message };
        }
    }
}
