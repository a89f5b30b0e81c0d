/*
 * Fades an element's opacity from 0 to 1, or from 1 to 0, over ms milliseconds; BeginAnimation
 * replaces any opacity animation already running on it.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace IxreNex.Library
{
    public static class Animations
    {
        public static void FadeIn(UIElement element, int ms)
        {
            element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(ms)));
        }

        public static void FadeOut(UIElement element, int ms)
        {
            element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(ms)));
        }
    }
}
