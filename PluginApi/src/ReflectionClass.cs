namespace Zalbevan
{
    using System;

    /// <summary>
    /// Reaches the properties and methods of one instance by name, public or not, while it is
    /// attached to it. A member that cannot be set or called throws, naming the member. Detach, or
    /// Dispose, lets go of the instance; later calls throw ObjectDisposedException.
    /// </summary>
    public class ReflectionClass<T> : IDisposable where T : class
    {
        private T _instance;

        public ReflectionClass(T instance)
        {
            this._instance = instance.CheckNullArgument(nameof(instance));
        }

        /// <summary>
        /// Sets a property that has a setter, declared on the instance's type or a base type.
        /// </summary>
        public void SetProperty(String name, Object value)
        {
            if (!this.GetAttachedInstance().SetPropertyValue(name, value))
            {
                throw new MissingMemberException(this._instance.GetType().FullName, name);
            }
        }

        /// <summary>
        /// Calls the method with this name and number of arguments and returns its result, null
        /// for a void method.
        /// </summary>
        public Object CallMethod(String name, Object[] args) => this.GetAttachedInstance().InvokeMethod(name, args ?? Array.Empty<Object>());

        public void Detach() => this._instance = null;

        public void Dispose() => this.Detach();

        private T GetAttachedInstance() => this._instance ?? throw new ObjectDisposedException(nameof(ReflectionClass<T>));
    }
}
