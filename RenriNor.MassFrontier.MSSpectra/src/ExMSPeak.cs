/*
 * Adds change notification to MSPeak: each overridden setter stores the value through the base
 * property and then raises PropertyChanged with that property's name. Handlers are held in one
 * private delegate field, which add and remove update with a lock-free compare-and-swap loop.
 * OnPropertyChanged invokes a snapshot of that field. The Accuracy and Resolution setters also
 * raise a change for Precision.
 */
using System.ComponentModel;

namespace RenriNor.MassFrontier.MSSpectra {
    public class ExMSPeak : MSPeak, INotifyPropertyChanged {
        private PropertyChangedEventHandler PropertyChangedHandler;

        /// <summary>
        /// Returns a new ExMSPeak rather than a plain MSPeak, so callers allocating through this
        /// override get the notifying type.
        /// </summary>
        public override BaseMSPeak Alloc() {
            return new ExMSPeak();
        }

        public override void Dealloc() {}

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                var handler = PropertyChangedHandler;
                PropertyChangedEventHandler wasHandler;
                do {
                    wasHandler = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Combine(wasHandler, value);
                    // The combined delegate is stored only if the field still holds wasHandler. If
                    // another thread changed it meanwhile, the returned value differs and the loop
                    // retries from that newer list, so no concurrent subscription is lost.
                    handler = System.Threading.Interlocked.CompareExchange(ref PropertyChangedHandler, newHandler, wasHandler);
                } while (handler != wasHandler);
            }
            remove {
                var handler = PropertyChangedHandler;
                PropertyChangedEventHandler wasHandler;
                do {
                    wasHandler = handler;
                    // Same retry loop as add; Delegate.Remove yields null once the last handler is
                    // removed.
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Remove(wasHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref PropertyChangedHandler, newHandler, wasHandler);
                } while (handler != wasHandler);
            }
        }

        protected void OnPropertyChanged(string propertyName) {
            // Reading the field into a local first means a concurrent remove that sets it to null
            // cannot strike between the null check and the call.
            var handler = PropertyChangedHandler;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override double Mass {
            get { return base.Mass; }
            set {
                base.Mass = value;
                OnPropertyChanged("Mass");
            }
        }

        public override double Abund {
            get { return base.Abund; }
            set {
                base.Abund = value;
                OnPropertyChanged("Abund");
            }
        }

        public override double Accuracy {
            get { return base.Accuracy; }
            set {
                base.Accuracy = value;
                // Precision listeners are told too; the Resolution setter does the same.
                OnPropertyChanged("Accuracy");
                OnPropertyChanged("Precision");
            }
        }

        public override double Resolution {
            get { return base.Resolution; }
            set {
                base.Resolution = value;
                OnPropertyChanged("Resolution");
                OnPropertyChanged("Precision");
            }
        }

        public override ushort IonType {
            get { return base.IonType; }
            set {
                base.IonType = value;
                OnPropertyChanged("IonType");
            }
        }

        public override PeakFlag PeakFlags {
            get { return base.PeakFlags; }
            set {
                base.PeakFlags = value;
                OnPropertyChanged("PeakFlags");
            }
        }

        public override void Copy(BaseMSPeak x) {
            base.Copy(x);
        }
    }
}
