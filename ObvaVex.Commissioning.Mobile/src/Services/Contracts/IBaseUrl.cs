/*
 * Supplies a base URL string through one Get call.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IBaseUrl
    {
        string Get();
    }
}
