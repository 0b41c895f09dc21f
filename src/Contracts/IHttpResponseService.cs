/*
 * Contract for turning an HttpResponseMessage into a ResultObject of T. The tests show an empty
 * 204 giving a default payload and a body that is not JSON giving Error.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ValbeLio.License.Contracts
{
    public interface IHttpResponseService
    {
        Task<ResultObject<T>> ProcessResponse<T>(HttpResponseMessage response, CancellationToken ct = default);
    }
}
