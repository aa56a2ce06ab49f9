using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PritaNix
{
    /// <summary>
    /// Shows one form at a time in a host panel, moving from the shown form to the next with a
    /// slide or a fade.
    /// </summary>
    public class FormSwitcher
    {
        public enum MoveingTypes
        {
            leftToRight,
            TO_RIGHT,
            Fading,
            ScrolInFromLeft
        }

        private static readonly Duration AnimationDuration = new Duration(TimeSpan.FromMilliseconds(300));
        private readonly Panel _host;

        public FormSwitcher(Panel host)
        {
            _host = host;
            _host.ClipToBounds = true;
        }

        public void ShowForm(UIElement form)
        {
            ShowForm(form, MoveingTypes.Fading);
        }

        /// <summary>
        /// leftToRight: both forms move to the right, the new one coming in from the left.
        /// TO_RIGHT: both move to the left, the new one coming in from the right.
        /// ScrolInFromLeft: the new form slides in from the left over the old one.
        /// Fading: the old form fades out while the new one fades in.
        /// </summary>
        public void ShowForm(UIElement form, MoveingTypes movingType)
        {
            var oldForms = _host.Children.Cast<UIElement>().Where(child => child != form).ToList();
            if (!_host.Children.Contains(form)) _host.Children.Add(form);
            var width = _host.ActualWidth;
            Action removeOldForms = () =>
            {
                foreach (var old in oldForms)
                {
                    _host.Children.Remove(old);
                    old.BeginAnimation(UIElement.OpacityProperty, null);
                    old.RenderTransform = Transform.Identity;
                }
            };
            form.BeginAnimation(UIElement.OpacityProperty, null);
            switch (movingType)
            {
                case MoveingTypes.leftToRight:
                    oldForms.ForEach(old => Slide(old, 0, width, null));
                    Slide(form, -width, 0, removeOldForms);
                    break;
                case MoveingTypes.TO_RIGHT:
                    oldForms.ForEach(old => Slide(old, 0, -width, null));
                    Slide(form, width, 0, removeOldForms);
                    break;
                case MoveingTypes.ScrolInFromLeft:
                    Slide(form, -width, 0, removeOldForms);
                    break;
                default:
                    oldForms.ForEach(old => Animate(old, UIElement.OpacityProperty, 1, 0, null));
                    Animate(form, UIElement.OpacityProperty, 0, 1, removeOldForms);
                    break;
            }
        }

        private static void Slide(UIElement element, double from, double to, Action completed)
        {
            var transform = new TranslateTransform();
            element.RenderTransform = transform;
            Animate(transform, TranslateTransform.XProperty, from, to, completed);
        }

        private static void Animate(IAnimatable target, DependencyProperty property, double from, double to, Action completed)
        {
            var animation = new DoubleAnimation(from, to, AnimationDuration);
            if (completed != null) animation.Completed += (sender, e) => completed();
            target.BeginAnimation(property, animation);
        }
    }
}
