/*
 * Checks BaseMobileNavigableViewModel page navigation against a navigator that records its calls.
 * The navigator is registered once in the static constructor, and each test clears the lists it
 * checks before acting. SampleNavigationViewModel counts its Initialize and Release calls.
 * SampleActionView implements INavigableView and is handed the view model instead of being pushed.
 */
using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.ViewModels;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>A view model shows its page: the view named after it is created, bound to it and handed to the navigator.</summary>
    [Collection("Workspace")]
    public class NavigationTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test of the class, so the registration
        /// is in place for every test.
        /// </summary>
        static NavigationTests()
        {
            IoC.Instance.Register<IMobileNavigator, RecordingNavigator>(true);
        }

        [Fact]
        public void Appear_PushesItsViewBoundToIt_AndInitializesOnce()
        {
            // IsModal is set so the push and the later pop can be checked for the modal flag.
            var viewModel = new SampleNavigationViewModel { IsModal = true };
            var navigator = IoC.Instance.Resolve<IMobileNavigator>() as RecordingNavigator;
            navigator.Pushed.Clear();
            navigator.Popped.Clear();

            viewModel.Appear();
            // A second Appear without a Disappear pushes the page again but does not run
            // Initialize a second time.
            viewModel.Appear();

            Assert.Equal(2, navigator.Pushed.Count);
            // The pushed view is SampleNavigationView, and its BindingContext is the view model
            // itself.
            var view = Assert.IsType<SampleNavigationView>(navigator.Pushed[0].View);
            Assert.Same(viewModel, view.BindingContext);
            Assert.True(navigator.Pushed[0].Modal);
            Assert.Equal(1, viewModel.Initialized);

            // Disappear runs Release once and goes back with the modal flag true, which matches
            // IsModal.
            viewModel.Disappear();
            Assert.Equal(1, viewModel.Released);
            Assert.Equal(new[] { true }, navigator.Popped);
            // After Disappear, a new Appear runs Initialize again, so the count goes to 2.
            viewModel.Appear();
            Assert.Equal(2, viewModel.Initialized);
        }

        [Fact]
        public void Appear_OfAViewThatHandlesItself_DoesNotNavigate()
        {
            var viewModel = new SampleActionViewModel();
            var navigator = IoC.Instance.Resolve<IMobileNavigator>() as RecordingNavigator;
            navigator.Pushed.Clear();

            viewModel.Appear();

            // Nothing is pushed; the view's Appear receives the view model instead.
            Assert.Empty(navigator.Pushed);
            Assert.Same(viewModel, SampleActionView.AppearedWith);
        }

        internal class RecordingNavigator : IMobileNavigator
        {
            /// <summary>
            /// Each NavigateTo call adds a pair of the view and the modal flag it was given.
            /// </summary>
            public readonly List<(object View, bool Modal)> Pushed = new List<(object, bool)>();
            public readonly List<bool> Popped = new List<bool>();
            public void NavigateTo(object view, bool showModal = false) => Pushed.Add((view, showModal));
            public void GoBack(bool hideModal = false) => Popped.Add(hideModal);
            /// <summary>
            /// GoBackAsync records nothing, so Popped only reflects GoBack.
            /// </summary>
            public void GoBackAsync(bool hideModal = false) { }
        }
    }

    public class SampleNavigationViewModel : BaseMobileNavigableViewModel
    {
        public int Initialized;
        public int Released;
        /// <summary>
        /// These counters let a test check how many times the base class calls Initialize and
        /// Release.
        /// </summary>
        public override void Initialize() => Initialized++;
        public override void Release() => Released++;
    }

    public class SampleNavigationView : Xamarin.Forms.BindableObject
    {
    }

    public class SampleActionViewModel : BaseMobileNavigableViewModel
    {
    }

    /// <summary>A view that runs an action instead of being shown.</summary>
    public class SampleActionView : INavigableView
    {
        /// <summary>
        /// The field is static so the test can read it without holding the view; its value carries
        /// over between tests.
        /// </summary>
        public static INavigableViewModel AppearedWith;
        public string BindId { get; set; }
        public void Appear(INavigableViewModel viewModel) => AppearedWith = viewModel;
        public void Disappear() { }
    }
}
