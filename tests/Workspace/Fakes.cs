/*
 * Provides implementations of the app's service contracts, plus two small subclasses, for the
 * workspace tests. OfflinePlatform reports no network and null directories, and throws
 * NotSupportedException from calls on views and files. ScriptedDialogs gives the static File from
 * BrowseFile and Ok from ShowMessage, and throws from its other members. MemoryWatch keeps a
 * device variable in a field. SampleWorkspace points a WorkspaceDesignerViewModel at a product's
 * package and makes its load reachable from tests.
 */
using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting;

namespace ObvaVex.Tests.Workspace
{
    /// <summary>Platform without network: packages come only from the local cache (and base of the other test platforms).</summary>
    public class OfflinePlatform : IPlatformService
    {
        /// <summary>
        /// Handlers are dropped, so no connection status change is ever raised.
        /// </summary>
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged { add { } remove { } }
        public string ApplicationDataDirectory => null;
        public string ApplicationReservedDirectory => null;
        public string DocumentsDirectory => null;
        public string AssemblyName => null;
        public string AssemblyVersion => null;
        /// <summary>
        /// The default value of PlatformOS.
        /// </summary>
        public PlatformOS CurrentPlatformOS => default;
        public void ActivateMainWiew() => throw new NotSupportedException();
        public void ChangeTheme(string themeName) => throw new NotSupportedException();
        /// <summary>
        /// These are virtual, so a derived test platform can replace them.
        /// </summary>
        public virtual void DisableMainView(bool overrideCursor = true) => throw new NotSupportedException();
        public virtual void EnableMainView() => throw new NotSupportedException();
        /// <summary>
        /// The timeout is ignored: the answer is false at once.
        /// </summary>
        public virtual bool IsConnected(int timeout = 5000) => false;
        public void LoadViewsLayout(INavigableViewModel viewModel) => throw new NotSupportedException();
        public bool OpenFilePath(string filePath) => throw new NotSupportedException();
        public bool ResetViewsLayout(INavigableViewModel viewModel) => throw new NotSupportedException();
        public void SaveViewsLayout(INavigableViewModel viewModel) => throw new NotSupportedException();
        public void StartApplication(string fileName = null) => throw new NotSupportedException();
    }

    /// <summary>Dialogs answered by the test: BrowseFile gives <see cref="File"/>.</summary>
    public class ScriptedDialogs : IDialogService
    {
        /// <summary>
        /// Static, so it has to be set before the code under test browses. It is shared by every
        /// instance and by subclasses.
        /// </summary>
        public static string File;
        /// <summary>
        /// A single path whatever the settings are, and null if File was never set.
        /// </summary>
        public string[] BrowseFile(DialogFileSettings settings) => new[] { File };
        public string BrowseFolder(string defaultFolderName = null) => throw new NotSupportedException();
        public void HideNotification() => throw new NotSupportedException();
        public string SaveFile(DialogFileSettings settings) => throw new NotSupportedException();
        public IDialog NonModalShowMessage(DialogMessageSettings settings) => throw new NotSupportedException();
        public void ShowNotification(DialogMessageSettings settings) => throw new NotSupportedException();
        public string RequestInput(DialogInputSettings settings) => throw new NotSupportedException();
        public int? RequestInteger(DialogInputIntegerSettings settings) => throw new NotSupportedException();
        public string[] SelectInput(DialogInputSettings settings) => throw new NotSupportedException();
        /// <summary>
        /// Every message is answered with Ok whatever its buttons are.
        /// </summary>
        public DialogResult ShowMessage(DialogMessageSettings settings) => DialogResult.Ok;
        public void ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds = 2000) => throw new NotSupportedException();
    }

    /// <summary>Device variable held in memory.</summary>
    public class MemoryWatch : Watch
    {
        /// <summary>
        /// Holds the last value written, or the default ValueUnion until the first write.
        /// </summary>
        private ValueUnion value;
        /// <summary>
        /// Read succeeds every time and raises OnValueRead with the stored value, as a device read
        /// would.
        /// </summary>
        public override bool Read(out ValueUnion value) { value = this.value; this.OnValueRead(value); return true; }
        /// <summary>
        /// Write stores the value and then reads it back, so it returns true and announces the new
        /// value.
        /// </summary>
        public override bool Write(ValueUnion value) { this.value = value; return this.Read(out _); }
    }

    /// <summary>Designer opened on the sample package of the product.</summary>
    public class SampleWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// The product path is set for version 1.0 with null as the fourth argument.
        /// </summary>
        public SampleWorkspace(string oemId, string productId) => this.Paths.SetProductPath(oemId, productId, "1.0", null);
        /// <summary>
        /// The base TryGetWorkspaceData is made public for tests under the same name.
        /// </summary>
        public new WorkspaceData TryGetWorkspaceData(CommissioningInfo info) => base.TryGetWorkspaceData(info);
        /// <summary>
        /// True unless LoadWorkspace reports NotOk.
        /// </summary>
        public bool Open(WorkspaceData data) => !this.LoadWorkspace(data).NotOk();
    }
}
