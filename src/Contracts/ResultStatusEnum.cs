/*
 * There are two outcomes. Success is 0, so a new ResultObject defaults to Success.
 */
namespace ValbeLio.License.Contracts
{
    public enum ResultStatusEnum
    {
        Success,
        Error
    }
}
