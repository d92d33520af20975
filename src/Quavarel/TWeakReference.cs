/*
 * A typed wrapper over WeakReference that holds a T without keeping it alive. Target casts with
 * as, so a collected object or one of another type reads as null; TargetOrDefault checks IsAlive
 * first.
 */
namespace Quavarel
{
    using System;

    public sealed class TWeakReference<T> where T : class
    {
        private WeakReference _reference;

        public TWeakReference(T target)
        {
            this._reference = new WeakReference(target);
        }

        public T Target
        {
            get
            {
                return this._reference.Target as T;
            }
            set
            {
                this._reference.Target = value;
            }
        }

        public bool IsAlive
        {
            get
            {
                return this._reference != null && this._reference.IsAlive;
            }
        }

        public T TargetOrDefault
        {
            get
            {
                // The object can still be collected between the IsAlive check and the read, so the
                // result may be null anyway.
                return (!this.IsAlive) ? null : this.Target;
            }
        }
    }
}
