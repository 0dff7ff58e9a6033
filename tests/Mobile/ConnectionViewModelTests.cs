using System;
using System.Collections.Generic;
using System.Reflection;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Tests.Cloud;
using ObvaVex.Tests.Workspace;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    [Collection("Workspace")]
    public class ConnectionViewModelTests
    {
        /// <summary>Answers the password prompts with the queued passwords, then cancels; records the messages.</summary>
        public class PasswordDialogs : ScriptedDialogs, IDialogService
        {
            public static readonly Queue<string> Answers = new Queue<string>();
            public static readonly List<string> Shown = new List<string>();
            string IDialogService.RequestInput(DialogInputSettings settings) => Answers.Count > 0 ? Answers.Dequeue() : null;
            DialogResult IDialogService.ShowMessage(DialogMessageSettings settings) { Shown.Add(settings.Message); return DialogResult.Ok; }
        }

        [Fact]
        public void BleAuth_TriesTheDevicePasswordThenTheDefaultThenAsksUntilCancelled()
        {
            IoC.Instance.Register<IRegistryService, MemoryRegistry>(true);
            IoC.Instance.Register<IDialogService, PasswordDialogs>(true);
            var bleAuth = typeof(ConnectionViewModel).GetMethod("BleAuth", BindingFlags.NonPublic | BindingFlags.Instance)
                .CreateDelegate<Func<Guid, Func<string, bool>, bool>>(new ConnectionViewModel());
            Guid device = Guid.NewGuid();
            var tried = new List<string>();
            Func<string, bool> DeviceAccepting(string password) => s => { tried.Add(s); return s == password; };

            PasswordDialogs.Answers.Enqueue("wrong");
            PasswordDialogs.Answers.Enqueue("secret");
            Assert.True(bleAuth(device, DeviceAccepting("secret")));
            Assert.Equal(new[] { "12345678", "wrong", "secret" }, tried);
            Assert.Equal(new[] { ApplicaStrings.WrongPassword }, PasswordDialogs.Shown);

            tried.Clear();
            Assert.True(bleAuth(device, DeviceAccepting("secret")));
            Assert.Equal(new[] { "secret" }, tried);

            tried.Clear();
            Assert.False(bleAuth(device, DeviceAccepting("other")));
            Assert.Equal(new[] { "secret", "12345678" }, tried);
        }
    }
}
