/*
 * Checks that the side menu built with no device connected lists exactly four entries, in a fixed
 * order. The class is in the "Workspace" collection, so xUnit does not run its container
 * registrations in parallel with the other classes of that collection.
 */
using System.Linq;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Tests.Nfc;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>The side menu offers what can be done before a device is connected.</summary>
    [Collection("Workspace")]
    public class MasterPageTests
    {
        [Fact]
        public void Menu_WithoutDevice_OffersConnectPackagesSettingsAndInfo()
        {
            // Both types are registered before the view model is created, so the test NFC manager
            // and the mobile workspace are already in the container when it is built.
            IoC.Instance.Register<BaseNFCManager, TestNFCManager>(true);
            IoC.Instance.Register<WorkspaceDesignerViewModel, MobileWorkspace>(true);

            var menu = new MasterPageViewModel().MasterPageItems.Select(i => i.Title);

            // Assert.Equal compares the two sequences element by element, so an extra entry, a
            // missing entry or a change of order all fail the test.
            Assert.Equal(new[] { ApplicaStrings.Connect, ApplicaStrings.PacketsManager, ApplicaStrings.Settings, ApplicaStrings.Info }, menu);
        }
    }
}
