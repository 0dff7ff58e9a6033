/*
 * Runs an action once, on the first time an event fires, and lets callers wait for that to happen.
 * The constructor attaches a handler. When the event fires, the handler runs the action, detaches
 * itself and releases a semaphore that starts at zero. WaitAsync or Wait then complete. Create the
 * awaiter before the event can fire, or the first occurrence is missed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public class EventHandlerAwaiter<TEventArgs>
    {
        private readonly SemaphoreSlim signal;

        public EventHandlerAwaiter(Action<EventHandler<TEventArgs>> attachEventHandler, Action<EventHandler<TEventArgs>> detachEventHandler, Func<TEventArgs, Task>
            actionToExecute)
        {
            if (attachEventHandler == null)
            {
                throw new ArgumentNullException(nameof(attachEventHandler));
            }

            if (detachEventHandler == null)
            {
                throw new ArgumentNullException(nameof(detachEventHandler));
            }

            // Zero initial count with a maximum of one: waiters block until the handler releases
            // it exactly once.
            signal = new SemaphoreSlim(0, 1);

            // ReSharper disable once JoinDeclarationAndInitializer
            EventHandler<TEventArgs> eventHandler = null;

            var fired = 0;

            eventHandler = async (sender, headerEventArgs) =>
            {
                if (Interlocked.Exchange(ref fired, 1) != 0)
                {
                    return;
                }

                // The action is awaited before the handler detaches and signals. Waiters therefore
                // resume only after the async action has completed.
                await actionToExecute(headerEventArgs);
                detachEventHandler(eventHandler);
                signal.Release();
            };

            attachEventHandler(eventHandler);
        }

        public EventHandlerAwaiter(Action<EventHandler<TEventArgs>> attachEventHandler, Action<EventHandler<TEventArgs>> detachEventHandler, Action<TEventArgs>
            actionToExecute)
        {
            if (attachEventHandler == null)
            {
                throw new ArgumentNullException(nameof(attachEventHandler));
            }

            if (detachEventHandler == null)
            {
                throw new ArgumentNullException(nameof(detachEventHandler));
            }

            signal = new SemaphoreSlim(0, 1);

            // ReSharper disable once JoinDeclarationAndInitializer
            EventHandler<TEventArgs> eventHandler = null;

            eventHandler = (sender, headerEventArgs) =>
            {
                actionToExecute(headerEventArgs);
                detachEventHandler(eventHandler);
                signal.Release();
            };

            attachEventHandler(eventHandler);
        }

        public Task WaitAsync()
        {
            return signal.WaitAsync();
        }

        public void Wait()
        {
            signal.Wait();
        }
    }
}
