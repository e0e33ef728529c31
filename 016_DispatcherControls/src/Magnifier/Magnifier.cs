/*
 * Zooms its content around a pressed point and lets the user pan the zoomed view by dragging. A
 * mouse press while not magnified moves RenderTransformOrigin to the press point and animates the
 * template's ScaleTransform up to Scale. Once magnified, a press starts a drag that shifts the
 * origin until release or leave. Three routed commands, bound per instance in the constructor,
 * step Scale by 0.2 or animate back to 1.0. A change of Scale while magnified is re-animated in
 * OnPropertyUpdated. The isDragging, trackingPoint and trackingOrigin fields carry drag state
 * between the mouse handlers.
 */
namespace Dispatcher.Controls.Magnifier
{
    using Dispatcher.Controls.Base;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;

    /// <summary>
    /// Defines a Magnifier control that will render a zoomed area of its content. 
    /// </summary>
    [TemplatePart(Name = "PART_ScaleTransform", Type = typeof(ScaleTransform))]
    public class Magnifier : BaseContentControl
    {
        #region [ Static Ctor ]

        /// <summary>
        /// Bounds for the command CanExecute checks: Scale is stepped down only while above 1.5 and
        /// up only while below 5.
        /// </summary>
        private const double MaxScaleOffset = 5;
        private const double MinScaleOffset = 1.5;



        public static readonly DependencyProperty AnimationDurationProperty;
        public static readonly DependencyProperty IsScalingEnabledProperty;
        public static readonly DependencyProperty ScaleProperty;
        public static readonly DependencyProperty IsMagnifiedProperty;


        /// <summary>
        /// Shared by all instances; each instance handles them through the CommandBindings its
        /// constructor adds.
        /// </summary>
        public static RoutedUICommand ScaleDownCommand;
        public static RoutedUICommand ScaleUpCommand;
        public static RoutedUICommand MinimizeCommand;

        static Magnifier()
        {
            AnimationDurationProperty = DependencyProperty.Register("AnimationDuration", typeof(TimeSpan), typeof(Magnifier), new PropertyMetadata(TimeSpan.FromMilliseconds(300.0), BaseContentControl.PropertyChangedCallback));
            IsScalingEnabledProperty = DependencyProperty.Register("IsScalingEnabled", typeof(bool), typeof(Magnifier), new PropertyMetadata(false, BaseContentControl.PropertyChangedCallback));
            ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(Magnifier), new PropertyMetadata(1.0, BaseContentControl.PropertyChangedCallback));
            IsMagnifiedProperty = DependencyProperty.Register("IsMagnified", typeof(bool), typeof(Magnifier), new PropertyMetadata(false, BaseContentControl.PropertyChangedCallback));


            ScaleDownCommand = new RoutedUICommand("ScaleDown", "ScaleDownCommand", typeof(Magnifier));
            ScaleUpCommand = new RoutedUICommand("Boost Longevity", "ScaleUpCommand", typeof(Magnifier));
            MinimizeCommand = new RoutedUICommand("Minimize", "MinimizeCommand", typeof(Magnifier));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Magnifier), new FrameworkPropertyMetadata(typeof(Magnifier)));
        }

        #endregion


        public Magnifier()
        {
            // CanExecute is checked before the 0.2 step, so Scale can pass a bound by one step:
            // 4.9 may go up to 5.1, and 1.6 down to 1.4.
            CommandBinding scaleDownCommandBinding = new CommandBinding(ScaleDownCommand, ScaleDownCommandExecuted, (sender, args) => args.CanExecute = Scale > MinScaleOffset);
            CommandBinding scaleUpCommandBinding = new CommandBinding(ScaleUpCommand, ScaleUpCommandExecuted, (sender, args) => args.CanExecute = Scale < MaxScaleOffset);
            CommandBinding minimizeCommandBinding = new CommandBinding(MinimizeCommand, MinimizeCommandExecuted, (sender, args) => args.CanExecute = IsScalingEnabled && IsMagnified);

            CommandBindings.Add(scaleDownCommandBinding);
            CommandBindings.Add(scaleUpCommandBinding);
            CommandBindings.Add(minimizeCommandBinding);
        }


        /// <summary>
        /// Does nothing unless IsScalingEnabled is set; a press while not magnified zooms in at the
        /// press point, and any later press starts a pan.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (!IsScalingEnabled)
                return;

            if (!IsMagnified)
            {
                var point = e.GetPosition(this);
                AnimateShow(point.X, point.Y);
            }
            else
            {
                // Capture keeps moves arriving while the pointer drags past the edge; the press
                // position and the current origin are the baseline that every move is measured
                // from.
                CaptureMouse();
                trackingPoint = e.GetPosition(this);
                trackingOrigin = RenderTransformOrigin;
                isDragging = true;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            isDragging = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (isDragging)
            {
                var point = e.GetPosition(this);

                // Gives the total displacement since the press, not since the last move, so each
                // move recomputes the origin from trackingOrigin.
                point.Offset(-trackingPoint.X, -trackingPoint.Y);

                // Sizes come from the content, which must be a Control; with any other content,
                // dragging changes nothing.
                var control = Content as Control;
                if (control != null)
                {
                    var w = control.ActualWidth;
                    var h = control.ActualHeight;

                    // Displacement as a fraction of the content size. For example, width 200 and a
                    // 50 px drag right gives 0.25, which moves the origin from 0.5 to 0.25,
                    // opposite to the drag.
                    var xMag = point.X != 0 ? 1 / (w / point.X) : 0;
                    var yMag = point.Y != 0 ? 1 / (h / point.Y) : 0;

                    var newX = TrimOrigin(trackingOrigin.X - xMag);
                    var newY = TrimOrigin(trackingOrigin.Y - yMag);

                    RenderTransformOrigin = new Point(newX, newY);
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            ReleaseMouseCapture();
            isDragging = false;
            base.OnMouseLeave(e);
        }

        #region [ Scaling Implementation ]

        private Transform scaleTransform;
        private bool isDragging;
        private Point trackingPoint;
        private Point trackingOrigin;
        private const double Offset = 0.05;

        private double TrimOrigin(double val)
        {
            if (val > 1.0)
                val = 1;
            else if (val < 0.0)
                val = 0;

            return val;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Null if the template has no such part or it is not a Transform; the show, hide and
            // scale methods then return without effect, and IsMagnified is left unchanged.
            scaleTransform = Template.FindName("PART_ScaleTransform", this) as Transform;
        }

        private void AnimateShow(double x, double y)
        {
            if (scaleTransform == null)
                return;

            var actWidth = ActualWidth;
            var actHeight = ActualHeight;

            // Converts the press to a relative origin pushed 0.1 horizontally and 0.05 vertically
            // toward the nearer edge. For example, x 100 in a 400 wide control gives 0.25 - 0.1 =
            // 0.15. Unlike the drag path, this value is not trimmed.
            RenderTransformOrigin = new Point((x / actWidth) + (XOffset(actWidth, x) * 2), (y / actHeight) + YOffset(actHeight, y));

            // Animates from the current scale to Scale. The same animation drives both axes so
            // they zoom evenly, and starting it replaces any animation already running on them.
            var storyBoard = new DoubleAnimation(Scale, AnimationDuration);

            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, storyBoard);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, storyBoard);

            IsMagnified = true;
        }

        private void ChangeScale(double scale)
        {
            if (scaleTransform == null)
                return;

            var storyBoard = new DoubleAnimation(scale, AnimationDuration);

            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, storyBoard);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, storyBoard);
        }

        /// <summary>
        /// Returns -Offset left of the middle and +Offset at or right of it; YOffset does the same
        /// for the vertical halves.
        /// </summary>
        private double XOffset(double width, double xPoint)
        {
            var half = width / 2;
            if (xPoint < half)
                return -Offset;
            return Offset;
        }

        private double YOffset(double height, double yPoint)
        {
            var half = height / 2;
            if (yPoint < half)
                return -Offset;
            return Offset;
        }

        /// <summary>
        /// Scale itself is kept, so the next press zooms back to the same level.
        /// </summary>
        public void AnimateHide()
        {
            if (scaleTransform == null)
                return;

            var storyBoard = new DoubleAnimation(1.0, AnimationDuration);

            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, storyBoard);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, storyBoard);

            IsMagnified = false;
        }

        private void ScaleDownCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Scale -= 0.2;
        }

        private void ScaleUpCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Scale += 0.2;
        }

        private void MinimizeCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            AnimateHide();
        }

        #endregion

        #region [ Properties ]

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public bool IsScalingEnabled
        {
            get { return (bool)GetValue(IsScalingEnabledProperty); }
            set { SetValue(IsScalingEnabledProperty, value); }
        }

        public TimeSpan AnimationDuration
        {
            get { return (TimeSpan)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public bool IsMagnified
        {
            get { return (bool)GetValue(IsMagnifiedProperty); }
            set { SetValue(IsMagnifiedProperty, value); }
        }

        #endregion

        /// <summary>
        /// Only Scale is handled here: while magnified the new value is animated at once, and
        /// otherwise it takes effect at the next AnimateShow.
        /// </summary>
        public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
        {
            if (args.Property == ScaleProperty && IsMagnified)
                ChangeScale(Scale);
        }
    }
}
