/*
 * NFC request kinds, connection channels and visualization modes; ConnectionType and
 * VisualizationType are int-backed and start at 0.
 */
namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public enum NfcRequest
    {
        None,
        Auth,
        Read,
        Write
    }

    public enum ConnectionType : int
    {
        none,
        nfc,
        bluetooth,
        wifi,
        remote
    }

    public enum VisualizationType : int
    {
        GRAPH,
        EVENT,
        LIVE,
        AUTO_SEND,
        SHARE
    }
}
