/*
 * Contract for signing in the configured account. LoginAsync and RefreshTokenAsync take no
 * credentials as arguments, and GetToken and IsAuthenticated expose the result.
 */
using System.Threading;
using System.Threading.Tasks;
using ValbeLio.License.Contracts.Response;

namespace ValbeLio.License.Contracts.Abstractions
{
    public interface IUserAuthenticationService
    {
        Task<ResultObject<LoginDataDto>> LoginAsync(CancellationToken ct = default);
        Task<ResultObject<LoginDataDto>> RefreshTokenAsync(CancellationToken ct = default);
        string GetToken();
        bool IsAuthenticated();
    }
}
