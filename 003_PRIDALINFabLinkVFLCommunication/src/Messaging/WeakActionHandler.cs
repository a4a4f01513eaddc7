namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The class encapsulating a weak references to delegate targets.
    /// </summary>
    /// <typeparam name="TArgs">
    /// The parameter type
    /// </typeparam>
    internal class WeakActionHandler<TArgs>
    {
        /// <summary>
        /// The weak reference.
        /// </summary>
        private readonly WeakReference target;

        /// <summary>
        /// The method reference.
        /// </summary>
        private readonly MethodInfo method;

        /// <summary>
        /// Initializes a new instance of the <see cref="WeakActionHandler{TArgs}"/> class.
        /// </summary>
        /// <param name="action">
        /// The action.
        /// </param>
        public WeakActionHandler(Action<TArgs> action)
        {
            // Only the delegate's target is held weakly; for a static method Target is null, so
            // Invoke never calls it.
            this.target = new WeakReference(action.Target);
            this.method = action.Method;
        }

        /// <summary>
        /// Gets a value indicating whether the target is <see cref="WeakReference.IsAlive"/>.
        /// </summary>
        protected bool IsTargetAvailable
        {
            get
            {
                return this.target.Target != null;
            }
        }

        /// <summary>
        /// The invoke.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        /// <returns>
        /// <value>true</value> if invoke was performed; otherwise, <value>false</value>.
        /// </returns>
        public virtual bool Invoke(TArgs e)
        {
            var testTarget = this.target.Target;
            if (testTarget == null)
            {
                return false;
            }

            // Reflection invoke wraps any exception from the handler in TargetInvocationException.
            this.method.Invoke(testTarget, new object[] { e });
            return true;
        }

        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="obj">
        /// The object.
        /// </param>
        /// <returns>
        /// <value>true</value> if is equal; otherwise <value>false</value>
        /// </returns>
        public override bool Equals(object obj)
        {
            var weakHandler = obj as WeakActionHandler<TArgs>;
            if (weakHandler == null)
            {
                return false;
            }

            // Compares the targets as they are now; after collection, two handlers with the same
            // method compare equal because both targets are null.
            return weakHandler.target != null && weakHandler.target.Target == this.target.Target && weakHandler.method == this.method;
        }

        /// <summary>
        /// The get hash code.
        /// </summary>
        /// <returns>
        /// The hash code of this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // Uses the WeakReference object's own hash, so equal handlers can have different hash
            // codes.
            return this.target.GetHashCode();
        }
    }
}
