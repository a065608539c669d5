/*
 * Displays a splash image that stays up for at least a given duration. Show opens it without
 * auto-close and starts a timer, whose single tick stops the timer and fades the splash out over
 * 300 ms.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace BrimerelValvovia.UIComponents.Splash
{
    // This class is not a ViewModel or Behavior.
    public class MzVaultSplashScreen : SplashScreen
    {
        private DispatcherTimer _dt;

        public MzVaultSplashScreen(string resourceName) : base(resourceName)
        {
        }

        public void Show(TimeSpan minDur, bool topmost=true)
        {
            // A non-null timer marks the splash as already shown, so later Show calls do nothing.
            if (_dt == null)
            {
                base.Show(false, topmost);
                _dt = new DispatcherTimer(minDur, DispatcherPriority.Loaded, CloseAfterDelay, Dispatcher.CurrentDispatcher);
            }
        }

        void CloseAfterDelay(object sender, EventArgs e)
        {
            // Stopped first so the timer cannot tick again and call Close a second time.
            _dt.Stop();
            this.Close(TimeSpan.FromMilliseconds(300));
        }
    }
}
