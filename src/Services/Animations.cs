/*
 * Slides a window between a collapsed height of 65 and its full height over 150 ms, using the
 * button from Utils.GetButtonThatHidesWindow as the toggle. Both methods share the static heights,
 * so a show sets the full height that the next hide starts from. Each animation disables the
 * button until it completes. It then labels the button for the next action: "↑ Hide" after
 * showing, or "🔍 Search" or "☏ Call" after hiding, depending on the router's active window.
 */
using ZalsaTor.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZalsaTor.Services
{
    public static class Animations
    {
        static double minimizedHeight = 65;
        /// <summary>
        /// Used only by a hide that runs before any show; ShowFormAnimation overwrites it.
        /// </summary>
        static double originalHeight = 260;
        public static void HideFormAnimation(Router router, Window window, DependencyProperty heightProperty)
        {
            var button = Utils.GetButtonThatHidesWindow(router, window);
            button.IsEnabled = false;

            var anim = new DoubleAnimation();
            anim.From = originalHeight;
            anim.To = minimizedHeight;
            anim.Duration = new Duration(TimeSpan.FromMilliseconds(150));

            anim.Completed += (s, e) =>
            {
                button.IsEnabled = true;
                if (router.activeForm is ScreenPopWindow || router.activeForm is ManualSearchWindow)
                {
                    button.Content = "🔍 Search";
                }
                else
                {
                    button.Content = "☏ Call";
                }
            };

            // Set the animation to the corresponding size of window
            window.BeginAnimation(heightProperty, anim);
        }

        public static void ShowFormAnimation(Router router, Window window, DependencyProperty heightProperty, double OriginalWindowHeight)
        {
            // Also places the error label 30 units above the full height, so a height of 260 gives
            // a top margin of 230.
            originalHeight = OriginalWindowHeight;
            var button = Utils.GetButtonThatHidesWindow(router, window);
            button.IsEnabled = false;

            var anim = new DoubleAnimation();
            anim.From = minimizedHeight;
            anim.To = originalHeight;
            anim.Duration = new Duration(TimeSpan.FromMilliseconds(150));

            anim.Completed += (s, e) =>
            {
                button.IsEnabled = true;
                button.Content = "↑ Hide";
            };
            // Set the animation to the corresponding size of window
            window.BeginAnimation(heightProperty, anim);

            // Set the position of the error message
            var errorLabel = Utils.GetErrorLabel(router, window);

            // Prevents flashes of red or green text on the screen
            errorLabel.Margin = new Thickness(0, originalHeight - 30, 0, 0);
        }
    }
}
