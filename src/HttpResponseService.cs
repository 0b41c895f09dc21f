/*
 * Turns an HttpResponseMessage into a ResultObject. The status code is always copied, and a failed
 * status puts the raw body into ErrorMessage. On success, any body other than a 204 is
 * deserialized from JSON into Result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ValbeLio.License.Contracts;

namespace ValbeLio.License.Client
{
    public sealed class HttpResponseService : IHttpResponseService
    {
        public HttpResponseService()
        {
        }

        public async Task<ResultObject<T>> ProcessResponse<T>(HttpResponseMessage response,
            CancellationToken ct = default)
        {
            ResultObject<T> resultObject = new ResultObject<T>
            {
                HttpStatusCode = response.StatusCode
            };
            // The body is read before the status check because it serves as the error message on
            // failure.
            var responseMessage = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                resultObject.ResultStatus = ResultStatusEnum.Error;
                resultObject.ErrorMessage = responseMessage;
                return resultObject;
            }

            // A 204 has no body to parse, so the result keeps the enum's default, Success, and Result
            // stays at its default.
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                GetDeserializedObject(resultObject, responseMessage);
            }

            return resultObject;
        }

        public static void GetDeserializedObject<T>(ResultObject<T> resultObject, string payload)
        {
            try
            {
                // Success is set first so that a throw from the deserializer overwrites it with
                // Error and the exception message; a body of JSON null still counts as Success
                // with Result left at its default.
                resultObject.ResultStatus = ResultStatusEnum.Success;
                resultObject.Result = JsonConvert.DeserializeObject<T>(payload);
            }
            catch (Exception e)
            {
                resultObject.ResultStatus = ResultStatusEnum.Error;
                resultObject.ErrorMessage = e.Message;
            }
        }
    }
}
