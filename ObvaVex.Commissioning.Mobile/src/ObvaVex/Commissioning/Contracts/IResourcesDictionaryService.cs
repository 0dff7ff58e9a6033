/*
 * Key-based reading and storing of shared objects; Set reports success as a bool.
 */
namespace ObvaVex.Commissioning.Contracts
{
    public interface IResourcesDictionaryService
    {
        object Get(string key);

        bool Set(string key, object value);
    }
}
