/*
 * Builds DoubleAnimation objects for storyboards: opacity fades in or out and a rotation sweep,
 * each bound by name to a target element. The one-argument fade overloads pass a half-second
 * duration to the timed versions. Callers add the returned animation to a Storyboard that can
 * resolve the target name.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows;

namespace AlbeLix.Tools.Application
{
    public static class AnimationTools
    {
        public static DoubleAnimation OpacityInAnimation(string target)
        {
            return OpacityInAnimation(target, TimeSpan.FromSeconds(.5));
        }

        public static DoubleAnimation OpacityInAnimation(string target, TimeSpan time)
        {
            var da = new DoubleAnimation();
            da.From = 0;
            da.To = 1;
            da.Duration = new Duration(time);

            Storyboard.SetTargetName(da, target);
            Storyboard.SetTargetProperty(da, new PropertyPath(UIElement.OpacityProperty));

            return da;
        }

        /// <summary>
        /// Sweeps from 180 to -180, a full 360-degree turn of decreasing angle; only the target
        /// name is set here, so the caller must set the target property, such as a rotation angle,
        /// before it runs.
        /// </summary>
        public static DoubleAnimation ReverseRotationAnimation(string target, TimeSpan time)
        {
            var da = new DoubleAnimation();
            da.From = 180;
            da.To = -180;
            da.Duration = time;

            Storyboard.SetTargetName(da, target);

            return da;
        }

        public static DoubleAnimation OpacityOutAnimation(string target)
        {
            return OpacityOutAnimation(target, TimeSpan.FromSeconds(.5));
        }

        public static DoubleAnimation OpacityOutAnimation(string target, TimeSpan time)
        {
            var da = new DoubleAnimation();
            da.From = 1;
            da.To = 0;
            da.Duration = new Duration(time);

            Storyboard.SetTargetName(da, target);
            Storyboard.SetTargetProperty(da, new PropertyPath(UIElement.OpacityProperty));

            return da;
        }
    }
}
