/*
 * A contract with one Initialize call for objects that need explicit setup.
 */
namespace ObvaVex.Commissioning.Contracts
{
    public interface IInitializer
    {
        void Initialize();
    }
}
