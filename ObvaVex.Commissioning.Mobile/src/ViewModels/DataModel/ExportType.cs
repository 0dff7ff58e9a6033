/*
 * Ways to deliver an export: email, share or save to disk.
 */
namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    public enum ExportType
    {
        SendEmail,
        ShareWith,
        ExportDisk
    }
}
