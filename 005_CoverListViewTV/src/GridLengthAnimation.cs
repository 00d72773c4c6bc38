using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace CoverListViewTV
{
    /// <summary>
    /// Animates a GridLength, such as a row's height or a column's width, from From to To over
    /// Duration, raising Completed at the end.
    /// </summary>
    public class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        /// <summary>
        /// The length at the clock's progress. Zero has no unit of its own, so an animation to zero
        /// keeps From's unit (40* shrinks through 20* to 0*); otherwise To's unit is used.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            double progress = animationClock.CurrentProgress.HasValue ? animationClock.CurrentProgress.Value : 0;
            GridLength from = From;
            GridLength to = To;
            GridUnitType unit = to.Value == 0 ? from.GridUnitType : to.GridUnitType;
            return new GridLength(from.Value + (to.Value - from.Value) * progress, unit);
        }
    }
}
