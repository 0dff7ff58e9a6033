/*
 * A single call that navigates the user to the store.
 */
namespace ObvaVex.Commissioning.Contracts
{
    public interface IStoreService
    {
        void NavigateToStore();
    }
}
