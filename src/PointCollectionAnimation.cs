/*
 * Declares an animation timeline for PointCollection properties. It holds a target collection, an
 * easing function and a Duration that is forwarded to the base timeline, and Freezable copying
 * creates fresh instances.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DORVOLOR
{
    class PointCollectionAnimation : AnimationTimeline
    {
        public PointCollection To { get; set; }
        public new Duration Duration { get => base.Duration; set => base.Duration = value; }
        public IEasingFunction EasingFunction { get; set; }

        public override Type TargetPropertyType => typeof(PointCollection);
        protected override Freezable CreateInstanceCore() => new PointCollectionAnimation();
    }
}
