// Stand-in for System.Windows.Interactivity (not served here): the base class of a behavior for
// one element, with the calls it overrides for being attached and detached.
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
