/*
 * Tracks the presentation source that the associated element is connected to, and reports each
 * connection change to subclasses through two empty virtual hooks. Attaching subscribes to source
 * changes and immediately reports the current source, if there is one. A source change reports
 * removal of the old source before addition of the new one. Detaching unsubscribes and reports
 * removal only when a subclass opts in.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace BrimerelValvovia.UXLibrary.Interactivity
{
    public abstract class PresentationSourceBehavior<T> : Behavior<T> where T : DependencyObject, IInputElement
    {
        private PresentationSource _presentationSource;

        /// <summary>
        /// When false, detaching leaves the last source stored and never raises the removal hook.
        /// </summary>
        protected bool CallOnRemovedFromPresentationSourceWhenDetaching { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            PresentationSource.AddSourceChangedHandler(AssociatedObject, HandleSourceChanged);
            _presentationSource = PresentationSource.FromDependencyObject(AssociatedObject);
            if (_presentationSource != null)
            {
                OnAddedToPresentationSource(_presentationSource);
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            PresentationSource.RemoveSourceChangedHandler(AssociatedObject, HandleSourceChanged);
            if (_presentationSource != null)
            {
                // Without the flag, the field keeps the old source after detaching.
                if (CallOnRemovedFromPresentationSourceWhenDetaching)
                {
                    OnRemovedFromPresentationSource(_presentationSource);
                    _presentationSource = null;
                }
            }
        }

        private void HandleSourceChanged(object sender, SourceChangedEventArgs e)
        {
            // The old source is released before the new one is stored and announced, so subclasses
            // never see both at once.
            if (_presentationSource != null)
            {
                OnRemovedFromPresentationSource(_presentationSource);
            }

            _presentationSource = e.NewSource;

            if (_presentationSource != null)
            {
                OnAddedToPresentationSource(_presentationSource);
            }
        }

        protected virtual void OnAddedToPresentationSource(PresentationSource presentationSource)
        {
        }

        protected virtual void OnRemovedFromPresentationSource(PresentationSource presentationSource)
        {
        }
    }
}
