using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DORVOLOR
{
    class PointCollectionAnimation : AnimationTimeline
    {
        public PointCollection To { get; set; }
        public Duration Duration { get; set; }
        public IEasingFunction EasingFunction { get; set; }

        public override Type TargetPropertyType => typeof(PointCollection);
        protected override Freezable CreateInstanceCore() => new PointCollectionAnimation();
    }
}
