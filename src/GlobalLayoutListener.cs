/*
 * Reports the on-screen keyboard height to a callback. The constructor registers the listener on
 * the activity's window decor view, so OnGlobalLayout runs on each layout pass of that view tree.
 * Each pass measures how far the visible window frame falls short of the display's height,
 * converts that gap from pixels to density-independent units and passes it to AoExibirTeclado. The
 * callback also fires with 0 when nothing covers the screen.
 */
using System;
using Android.Graphics;
using Android.Views;
using Java.Lang;
using Android.Content.Res;
using Android.App;

namespace Jalmelix.Mobile
{
    public class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private readonly Android.App.Activity activity;
        /// <summary>
        /// Chamado com a altura do teclado na tela.
        /// </summary>
        public Action<float> AoExibirTeclado;

        public GlobalLayoutListener(Android.App.Activity act)
        {
            activity = act;
            // Any null link in this chain means there is no observer to attach to, so construction
            // fails instead of silently never reporting.
            if (activity?.Window?.DecorView?.ViewTreeObserver == null)
            {
                throw new InvalidOperationException(GetType().FullName + ".Constructor: The activity or a follow up variable is null!");
            }

            activity.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        public void OnGlobalLayout()
        {
            var screenSize = new Point();
            activity.WindowManager?.DefaultDisplay?.GetSize(screenSize);
            var windowVisibleDisplayFrame = new Rect();
            var contentView = activity.FindViewById(Android.Resource.Id.Content);

            // Without the content view the visible frame cannot be measured, so this pass reports
            // nothing.
            if (contentView == null)
            {
                return;
            }

            contentView.GetWindowVisibleDisplayFrame(windowVisibleDisplayFrame);

            // For a 2000 px display with the visible frame ending at 1200 px, the keyboard takes
            // 800 px; a frame reaching past the display clamps to 0.
            var keyboardHeight = System.Math.Max(0, screenSize.Y - windowVisibleDisplayFrame.Bottom);

            // Dividing by the screen density turns 800 px at density 2.0 into 400 units.
            var keyboardHeightAjust = keyboardHeight / Resources.System?.DisplayMetrics?.Density ?? 1f;

            if (keyboardHeightAjust >= 0)
            {
                AoExibirTeclado?.Invoke(keyboardHeightAjust);
            }
            
        }
    }
}
