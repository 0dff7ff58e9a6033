using System;

namespace ObvaVex
{
    /// <summary>Base class of the entities that release resources when they are disposed.</summary>
    public abstract class DisposableEntity : IDisposable
    {
        /// <summary>Gets whether the entity has been disposed.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>Disposes the entity once: the later calls do nothing.</summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
            OnDispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases the resources of the entity. Called once, by <see cref="Dispose"/>.</summary>
        protected virtual void OnDispose()
        {
        }
    }
}
