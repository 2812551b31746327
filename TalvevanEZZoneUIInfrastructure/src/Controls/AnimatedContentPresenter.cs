/*
 * A content presenter that slides its content open or shut by animating Height whenever IsExpanded
 * changes. The property-changed callback sends true to Expand and false to Collapse, and both hand
 * the start and end heights to Animate. Each animation stops when it finishes, so Height falls
 * back to the value set just before it ran.
 */
namespace Talvevan.EZZone.UI.Infrastructure.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public class AnimatedContentPresenter : ContentPresenter {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(
                "IsExpanded", typeof(Boolean), typeof(AnimatedContentPresenter),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, IsExpandedPropertyChanged
                )
            );

        /// <summary>
        /// Length of every expand and collapse animation.
        /// </summary>
        private Duration duration = new Duration(TimeSpan.FromMilliseconds(500.0d));

        public AnimatedContentPresenter() {
            // Hidden at first: false is the default value of IsExpanded, so the changed callback
            // does not run for it.
            Visibility = Visibility.Collapsed;
        }

        public Boolean IsExpanded {
            get { return (Boolean)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        private static void IsExpandedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            AnimatedContentPresenter presenter = sender as AnimatedContentPresenter;
            if (presenter != null) {
                if ((Boolean)e.NewValue)
                    presenter.Expand();
                else
                    presenter.Collapse();
            }
        }

        private void Expand() {
            Visibility = Visibility.Visible;
            if (IsLoaded) {
                // NaN means automatic height, so Measure reports the content's natural height
                // instead of an old fixed one.
                Height = Double.NaN;
                Measure(new Size(MaxWidth, MaxHeight));
                Double fromValue = 0.0;
                // If the content wants 120 pixels, Height animates from 0 to 120, then returns to
                // automatic height.
                Double toValue = DesiredSize.Height;
                Animate(fromValue, toValue, duration);
            } else {
                Height = Double.NaN;
            }
        }

        private void Collapse() {
            Double fromValue = 0.0;
            Double toValue = ActualHeight;
            // Height is set to 0 first, so it stays shut once the animation from ActualHeight down
            // to 0 stops.
            Height = fromValue;
            Animate(toValue, fromValue, duration);
        }

        private void Animate(Double fromValue, Double toValue, Duration durationValue) {
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation(fromValue, toValue, durationValue);
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(HeightProperty));
            storyboard.Children.Add(animation);
            // With Stop, Height goes back to its set value when the animation ends, rather than
            // holding the animation's last value.
            storyboard.FillBehavior = FillBehavior.Stop;
            storyboard.Begin(this);
        }
    }
}
