/*
 * Shows a list of agreement items, and each one must be checked before the Accept command can run.
 * Each item gets its text from a delegate in ApplicationConstants.Eula. Each item also calls back
 * into the command, so its enabled state is re-evaluated whenever a checkbox changes. Running the
 * command writes a value through the registry service and then shows the home view model returned
 * by the factory, if there is one.
 */
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class DisclaimerViewModel : BaseMobileNavigableViewModel
    {
        private readonly IRegistryService registryService = IoC.Instance.Resolve<IRegistryService>();

        private List<EulaElement> elements;
        /// <summary>
        /// The getter creates an empty list on first read, so it never returns null; with no items,
        /// All returns true and Accept is enabled at once.
        /// </summary>
        public List<EulaElement> Elements { get => elements ?? (elements = new List<EulaElement>()); set => SetProperty(ref elements, value); }

        private DelegateCommand acceptCommand;
        public ICommand Accept { get => acceptCommand; set => SetProperty(ref acceptCommand, value as DelegateCommand); }

        public DisclaimerViewModel() : base()
        {
            // The command must exist before the elements are built, because each element captures
            // its RaiseCanExecuteChanged as the check callback.
            acceptCommand = new DelegateCommand(ExecuteContinue, AcceptCommandCanExecute);
            Elements = ApplicationConstants.Eula.Select(e => new EulaElement()
            {
                MessageFunc = e,
                OnCkeck = acceptCommand.RaiseCanExecuteChanged,
            }).ToList();
        }

        private bool AcceptCommandCanExecute() => Elements.All(e => e.IsChecked);

        public void ExecuteContinue()
        {
            // The boolean returned by TrySetValue is ignored, so navigation continues whatever the
            // write reports.
            registryService.TrySetValue("EulaVersion", 1);
            MasterPageViewModel.HomeViewModelFactory()?.Appear();
        }

        public class EulaElement : NotificableEntity
        {
            private bool isChecked;

            /// <summary>
            /// The callback fires only when SetProperty reports a change, so assigning the same
            /// value again does not re-query the command.
            /// </summary>
            public bool IsChecked { get => isChecked; set { if (SetProperty(ref isChecked, value)) OnCkeck?.Invoke(); } }

            public string Message => MessageFunc?.Invoke();

            public Func<string> MessageFunc { get; set; }
            public Action OnCkeck { get; set; }
        }
    }
}
