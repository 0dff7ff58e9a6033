/*
 * A contract with one Release call for objects that must be explicitly released.
 */
namespace ObvaVex.Commissioning.Contracts
{
    public interface IReleaser
    {
        void Release();
    }
}
