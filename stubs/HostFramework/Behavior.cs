// Stand-in for System.Windows.Interactivity's Behavior<T>, which no registry serves.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// A behavior put on an object of type T with Attach and taken off with Detach.
    /// </summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(T associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
