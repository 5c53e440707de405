// Stand-in for System.Windows.Interactivity (not served here): a behavior that attaches to one
// element and is told when it is attached and detached.
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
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
