/*
 * Reports the device form factor both as a string and as a TargetIdiom value, whose first member
 * Unsupported is 0.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IIdiomService
    {
        string GetIdiom();

        TargetIdiom GetTargetIdiom();
    }

    public enum TargetIdiom
    {
        Unsupported,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch
    }
}
