/*
 * Outcome of one call: the HTTP status, Success or Error, an error message and the typed payload.
 */
using System.Net;

namespace ValbeLio.License.Contracts
{
    public class ResultObject<T>
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public ResultStatusEnum ResultStatus { get; set; }
        public string ErrorMessage { get; set; }
        public T Result { get; set; }
    }
}
