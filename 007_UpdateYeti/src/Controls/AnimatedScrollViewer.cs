using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace UpdateYeti.Controls
{
    /// <summary>
    /// A scroll viewer that glides to the new position when the mouse wheel turns.
    /// </summary>
    public class AnimatedScrollViewer : ScrollViewer
    {
        /// <summary>
        /// VerticalOffset cannot be animated directly, so this property is animated instead and its
        /// change callback passes each value to ScrollToVerticalOffset.
        /// </summary>
        public static readonly DependencyProperty AnimatedOffsetProperty = DependencyProperty.Register(
            "AnimatedOffset", typeof(double), typeof(AnimatedScrollViewer),
            new PropertyMetadata(0d, (d, e) => ((ScrollViewer)d).ScrollToVerticalOffset((double)e.NewValue)));

        private double _target;

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // If the last glide has ended (within 1 pixel), start from the current offset.
            // Otherwise start from the pending target, so quick wheel turns add up instead of
            // being lost mid-animation.
            var from = Math.Abs(_target - VerticalOffset) < 1 ? VerticalOffset : _target;
            // Delta is positive when the wheel turns up, so it is subtracted and the result is
            // kept within 0..ScrollableHeight. For example, a target of 300 and one notch of 120
            // gives 180.
            _target = Math.Max(0, Math.Min(ScrollableHeight, from - e.Delta));
            BeginAnimation(AnimatedOffsetProperty, new DoubleAnimation(VerticalOffset, _target, TimeSpan.FromMilliseconds(250))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            });
            // Marked handled so the base ScrollViewer does not also jump by its own step.
            e.Handled = true;
        }
    }
}
