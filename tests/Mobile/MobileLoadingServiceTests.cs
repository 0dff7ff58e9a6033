/*
 * Drives a real MobileLoadingService against the Screen test class, with a dispatcher that runs UI
 * work inline. xUnit creates a new instance of the class for each test, so every test starts with
 * an empty Screen and an empty queue. The tests cover a nested operation, operations held back
 * while the service is suspended, and an action that throws.
 */
using System;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Components.Services;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>The queue of loading operations: the progress popup shows the newest running operation, the main view is locked while any runs.</summary>
    public class MobileLoadingServiceTests
    {
        private readonly Screen screen = new Screen();
        private readonly MobileLoadingService service;

        public MobileLoadingServiceTests()
        {
            // Screen is passed twice because it is both the main view that gets locked and the
            // popup service that shows progress.
            service = new MobileLoadingService(new CallerThreadDispatcher(), screen, screen);
        }

        [Fact]
        public async Task NestedOperation_IsShownOnTopAndTheOuterComesBack()
        {
            var outer = new LoadingOperation("Loading workspace", "Please wait");
            var inner = new LoadingOperation("Reading parameters", "Please wait");

            await service.ExecuteOperationAsync(outer, async () =>
            {
                Assert.True(screen.Locked);
                // While the inner operation runs it is the one on screen. After it ends, the outer
                // one is shown again.
                await service.ExecuteOperationAsync(inner, () => Assert.Equal(inner, screen.Shown));
                Assert.Equal(outer, screen.Shown);
                Assert.True(service.HasOperations);
            });

            // Three entries: the outer operation, the inner one, then the outer one shown again
            // when the inner one leaves the queue.
            Assert.Equal(new[] { outer, inner, outer }, screen.Shows);
            Assert.True(outer.IsCompleted && inner.IsCompleted);
            Assert.False(service.HasOperations);
            Assert.Null(screen.Shown);
            Assert.False(screen.Locked);
        }

        [Fact]
        public async Task Suspended_ShowsNothingUntilResumed()
        {
            var operation = new LoadingOperation("Writing configuration", "Please wait");
            var resumed = new TaskCompletionSource<bool>();

            // The service is suspended before the operation is queued, so the operation waits and
            // nothing is shown.
            await service.Suspend();
            Task running = service.ExecuteOperationAsync(operation, async () => await resumed.Task);
            // The delay gives the queued operation time to reach the screen. An empty Shows list
            // proves the suspension held it back.
            await Task.Delay(50);
            Assert.Empty(screen.Shows);

            // After Resume the pending operation is shown while its action is still waiting on the
            // TaskCompletionSource.
            await service.Resume();
            Assert.Equal(operation, screen.Shown);

            // Completing the source lets the action finish, and the operation leaves the queue.
            resumed.SetResult(true);
            await running;
            Assert.Null(screen.Shown);
            Assert.False(screen.Locked);
        }

        [Fact]
        public async Task FailingOperation_IsCanceledAndLeavesTheQueue()
        {
            var operation = new LoadingOperation("Connecting", "Please wait");

            // The explicit Action selects the synchronous overload, because a lambda that only
            // throws would also fit the Func<Task> overload.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.ExecuteOperationAsync(operation, new Action(() => throw new InvalidOperationException())));

            // A failed action marks the operation as canceled, the exception still reaches the
            // caller, and the popup and lock are cleared.
            Assert.True(operation.IsCanceled);
            Assert.False(service.HasOperations);
            Assert.Null(screen.Shown);
            Assert.False(screen.Locked);
        }
    }
}
