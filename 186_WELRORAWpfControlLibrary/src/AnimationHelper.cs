/*
 * Animates a double-valued dependency property from the value it currently shows to a target value
 * over a given number of seconds, and keeps the end value afterwards. Both StartAnimation
 * overloads run through one path. When the animation completes, the animated value is written as
 * the property's own value. The animation is then removed through CancelAnimation, and only after
 * that does the optional callback run.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

using WELRORA.UtilsManaged;

namespace WELRORA.Wpf.ControlLibrary
{
    public static class AnimationHelper
    {
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds)
        {
            StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
        }

        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds, EventHandler completedEvent)
        {
            // The cast requires a property of type double. GetValue returns the effective value,
            // so starting a new animation mid-way continues from where the running one currently
            // is.
            double fromValue = (double)animatableElement.GetValue(dependencyProperty);

            DoubleAnimation doubleAnimation = new DoubleAnimation()
            {
                From = fromValue,
                To = toValue,
                Duration = TimeSpan.FromSeconds(animationDurationSeconds)
            };

            doubleAnimation.Completed += delegate(System.Object sender, EventArgs e)
            {
                // Copying the animated value into the property before removing the animation keeps
                // the element at the end value. Removing the animation first would drop the
                // property back to its value from before the animation.
                animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
                AnimationHelper.CancelAnimation(animatableElement, dependencyProperty);

                if (completedEvent != null)
                {
                    completedEvent(sender, e);
                }
            };
            doubleAnimation.Freeze();

            animatableElement.BeginAnimation(dependencyProperty, doubleAnimation);
        }

        public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
        {
            // Passing null clears the animation on this property, so it shows its base value
            // again.
            animatableElement.BeginAnimation(dependencyProperty, null);
        }

    }
}
