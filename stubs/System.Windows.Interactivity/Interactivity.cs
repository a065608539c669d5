// Stand-in for System.Windows.Interactivity (Blend SDK): behaviors, triggers and trigger actions
// attached to elements through the Interaction.Behaviors / Interaction.Triggers collections.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    /// <summary>
    /// Common attach/detach logic of behaviors, triggers and actions.
    /// </summary>
    public abstract class AttachedObject : Animatable, IAttachedObject
    {
        private readonly Type associatedType;
        private DependencyObject associatedObject;

        internal AttachedObject(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject => associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => associatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == associatedObject)
            {
                return;
            }
            if (associatedObject != null)
            {
                throw new InvalidOperationException("An instance can be attached to only one object at a time.");
            }
            if (dependencyObject != null && !associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(GetType().Name + " cannot be attached to " + dependencyObject.GetType().Name + ".");
            }
            associatedObject = dependencyObject;
            OnAttachedCore(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            OnDetachingCore();
            associatedObject = null;
        }

        internal virtual void OnAttachedCore(DependencyObject dependencyObject)
        {
        }

        internal virtual void OnDetachingCore()
        {
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior : AttachedObject
    {
        internal Behavior(Type associatedType) : base(associatedType)
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public abstract class TriggerAction : AttachedObject
    {
        internal TriggerAction(Type associatedType) : base(associatedType)
        {
        }

        protected TriggerAction() : base(typeof(DependencyObject))
        {
        }

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerBase : AttachedObject
    {
        internal TriggerBase(Type associatedType) : base(associatedType)
        {
            Actions = new TriggerActionCollection();
        }

        public TriggerActionCollection Actions { get; }

        internal override void OnAttachedCore(DependencyObject dependencyObject)
        {
            ((IAttachedObject)Actions).Attach(dependencyObject);
        }

        internal override void OnDetachingCore()
        {
            ((IAttachedObject)Actions).Detach();
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected TriggerBase() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public abstract class EventTriggerBase : TriggerBase<DependencyObject>
    {
        protected abstract string GetEventName();

        protected virtual void OnEvent(EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }
    }

    public abstract class EventTriggerBase<T> : EventTriggerBase where T : class
    {
    }

    /// <summary>
    /// A collection whose items are attached to the collection's associated object.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject where T : DependencyObject, IAttachedObject
    {
        private readonly List<T> attached = new List<T>();
        private DependencyObject associatedObject;

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (sender, e) => Synchronize();
        }

        DependencyObject IAttachedObject.AssociatedObject => associatedObject;

        void IAttachedObject.Attach(DependencyObject dependencyObject)
        {
            associatedObject = dependencyObject;
            Synchronize();
        }

        void IAttachedObject.Detach()
        {
            foreach (var item in attached)
            {
                item.Detach();
            }
            attached.Clear();
            associatedObject = null;
        }

        private void Synchronize()
        {
            if (associatedObject == null)
            {
                return;
            }
            foreach (var item in attached.Except(this).ToList())
            {
                item.Detach();
                attached.Remove(item);
            }
            foreach (var item in this.Except(attached).ToList())
            {
                item.Attach(associatedObject);
                attached.Add(item);
            }
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        protected override Freezable CreateInstanceCore() { return new BehaviorCollection(); }
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        protected override Freezable CreateInstanceCore() { return new TriggerCollection(); }
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore() { return new TriggerActionCollection(); }
    }

    public static class Interaction
    {
        // Registered under other names so that XAML reaches the collections through the Get methods.
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(OnCollectionChanged));

        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(OnCollectionChanged));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnCollectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (args.OldValue as IAttachedObject)?.Detach();
            (args.NewValue as IAttachedObject)?.Attach(obj);
        }
    }
}
