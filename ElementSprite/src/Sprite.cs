/*
 * Wraps a FrameworkElement so scripts can animate its opacity and render transforms, and the
 * element can be put back afterwards. The constructor rebuilds the RenderTransform into a group of
 * scale, skew, rotate and translate transforms, then snapshots opacity and those values. It then
 * creates the ScriptStageExecutor that runs each stage and supplies State. ExecuteAsync walks a
 * script's stages through that executor and repeats them per the script's RepeatBehavior, while
 * Pause, Resume and Stop forward to it. Every property setter except Origin stops the executor
 * before writing, and Restore, which also runs on Unloaded, stops it and writes the snapshot back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace ElementSprite
{
    public class Sprite : StageExecutor
    {
        /// <summary>
        /// SaveOrignalState fills this snapshot and RestoreState writes it back. A field keeps its
        /// initializer (opacity and scale 1, angles 0, centre 0.5) when the lookup for its
        /// transform yields null.
        /// </summary>
        private double _orignalOpacity = 1.0;
        private double _orignalX = 0;
        private double _orignalY = 0;
        private double _orignalRotateAngle = 0.0;
        private double _orignalRotateCenterX = 0.5;
        private double _orignalRotateCenterY = 0.5;
        private double _orignalScaleX = 1.0;
        private double _orignalScaleY = 1.0;
        private double _orignalSkewAngleX = 0.0;
        private double _orignalSkewAngleY = 0.0;
        /// <summary>
        /// True from construction until ExecuteAsync starts, and true again after Restore.
        /// </summary>
        private bool _isOrignal = true;
        /// <summary>
        /// Created in the constructor; State, Pause, Resume, Stop and every stage run go through
        /// this one instance.
        /// </summary>
        private ScriptStageExecutor _scriptStageExecutor = null;

        public bool IsOrignal
        {
            get { return _isOrignal; }
            private set { _isOrignal = value; }
        }

        /// <summary>
        /// The sprite keeps no run state of its own; this is whatever the stage executor reports.
        /// </summary>
        public override ExecutorStates State
        {
            get { return _scriptStageExecutor.State; }
        }

        public double Opacity
        {
            get { return this.Element.Opacity; }
            set
            {
                // Stopping first ends any running stage before the value is written, as every
                // transform setter below also does.
                Stop();
                this.Element.Opacity = value;
            }
        }

        public Point Origin
        {
            get { return this.Element.RenderTransformOrigin; }
            set
            {
                // Unlike the other setters, this one does not stop the running script.
                this.Element.RenderTransformOrigin = value;
            }
        }

        /// <summary>
        /// Backed by the TranslateTransform in the group. When the lookup yields null, the getter
        /// gives (0,0) and the setter writes nothing.
        /// </summary>
        public Point Location
        {
            get
            {
                var transform = this.Element.RenderTransformGetChild<TranslateTransform>();

                return (transform == null) ? default(Point) : new Point(transform.X, transform.Y);
            }
            set
            {
                Stop();

                var transform = this.Element.RenderTransformGetChild<TranslateTransform>();

                if (transform != null)
                {
                    // A NaN component leaves that axis as it is, so new Point(double.NaN, 20)
                    // changes only Y.
                    if (!Double.IsNaN(value.X)) transform.X = value.X;
                    if (!Double.IsNaN(value.Y)) transform.Y = value.Y;
                }
            }
        }

        /// <summary>
        /// ScaleX and ScaleY share one ScaleTransform; with none found, the getter reports 1.0, the
        /// identity scale.
        /// </summary>
        public double ScaleX
        {
            get
            {
                var transform = this.Element.RenderTransformGetChild<ScaleTransform>();

                return (transform == null) ? 1.0 : transform.ScaleX;
            }
            set
            {
                Stop();

                var transform = this.Element.RenderTransformGetChild<ScaleTransform>();

                if (transform != null) transform.ScaleX = value;
            }
        }

        public double ScaleY
        {
            get
            {
                var transform = this.Element.RenderTransformGetChild<ScaleTransform>();

                return (transform == null) ? 1.0 : transform.ScaleY;
            }
            set
            {
                Stop();

                var transform = this.Element.RenderTransformGetChild<ScaleTransform>();

                if (transform != null) transform.ScaleY = value;
            }
        }

        public double RotateAngle
        {
            get
            {
                var transform = this.Element.RenderTransformGetChild<RotateTransform>();

                return (transform == null) ? 0.0 : transform.Angle;
            }
            set
            {
                Stop();

                var transform = this.Element.RenderTransformGetChild<RotateTransform>();

                if (transform != null) transform.Angle = value;
            }
        }

        /// <summary>
        /// CenterX and CenterY of the RotateTransform. NaN components are skipped as in Location,
        /// and (0,0) is returned when no rotate transform is found.
        /// </summary>
        public Point RotateCenter
        {
            get
            {
                var transform = this.Element.RenderTransformGetChild<RotateTransform>();

                return (transform == null) ? default(Point) : new Point(transform.CenterX, transform.CenterY);
            }
            set
            {
                Stop();

                var transform = this.Element.RenderTransformGetChild<RotateTransform>();

                if (transform != null)
                {
                    if (!Double.IsNaN(value.X)) transform.CenterX = value.X;
                    if (!Double.IsNaN(value.Y)) transform.CenterY = value.Y;
                }
            }
        }

        /// <summary>
        /// Both skew angles come from the one SkewTransform, and 0 is reported when none is found.
        /// </summary>
        public double SkewAngleX
        {
            get
            {
                var transform = this.Element.RenderTransformGetChild<SkewTransform>();

                return (transform == null) ? 0.0 : transform.AngleX;
            }
            set
            {
                Stop();

                var transform = this.Element.RenderTransformGetChild<SkewTransform>();

                if (transform != null) transform.AngleX = value;
            }
        }

        public double SkewAngleY
        {
            get
            {
                var transform = this.Element.RenderTransformGetChild<SkewTransform>();

                return (transform == null) ? 0.0 : transform.AngleY;
            }
            set
            {
                Stop();

                var transform = this.Element.RenderTransformGetChild<SkewTransform>();

                if (transform != null) transform.AngleY = value;
            }
        }

        public Sprite(FrameworkElement element)
            : base(element)
        {
            // The group must exist before the snapshot is taken. The snapshot then holds the
            // values of any reused transforms and the defaults of newly created ones.
            this.SetRenderTransform();
            this.SaveOrignalState();

            this._scriptStageExecutor = new ScriptStageExecutor(element);
            // Unloading the element runs Restore, which stops any script and writes the snapshot
            // back.
            element.Unloaded += this.OnElementUnloaded;
        }

        public async Task ExecuteAsync(Script script)
        {
            var element = this.Element;

            // Running requires a loaded element; only after this check is the sprite marked as
            // changed from its original state.
            if (!element.IsLoaded) throw InnerSpriteExceptions.CreateCanNotExecuteBeforeLoaded();

            this.IsOrignal = false;

            var repeatBehavior = script.RepeatBehavior;
            var repeatCount = 0;
            // DateTime ticks and TimeSpan ticks are both 100-nanosecond units, so elapsed ticks
            // compare directly with the repeat duration, e.g. 2 seconds is 20,000,000 ticks. The
            // same start value is handed to every stage on every pass.
            var startTime = DateTime.Now.Ticks;

            // The do-while runs the stages at least once, even for a count of 0. A fractional
            // count rounds up: 2.5 keeps looping while repeatCount is 0, 1 and 2, giving three
            // passes.
            do
            {
                foreach (var stage in script.Stages)
                {
                    // Each stage is awaited in turn, so the next one begins only after this one
                    // reports back.
                    var isCompleted = await this._scriptStageExecutor.ExecuteAsync(stage, startTime);

                    // A stopped stage ends the whole run, repeats included.
                    if (!isCompleted) return;
                }

                // With a count of 3 the stages run three times; a duration-based behavior keeps
                // looping until that much time has passed since the start, and neither count nor
                // duration gives a single pass.
                repeatCount++;
            } while (((repeatBehavior.HasCount) && (repeatCount < repeatBehavior.Count))
                || ((repeatBehavior.HasDuration) && (DateTime.Now.Ticks - startTime < repeatBehavior.Duration.Ticks)));
        }

        public override void Pause()
        {
            this._scriptStageExecutor.Pause();
        }

        public override void Resume()
        {
            this._scriptStageExecutor.Resume();
        }

        public override void Stop()
        {
            this._scriptStageExecutor.Stop();
        }

        public void Restore()
        {
            // Stop comes first so no stage is still driving the values when the snapshot is
            // written back.
            this.Stop();
            RestoreState();

            this.IsOrignal = true;
        }

        private void OnElementUnloaded(Object sender, RoutedEventArgs e)
        {
            this.Restore();
        }

        /// <summary>
        /// Writes straight to the element and its transforms rather than through the public
        /// setters, so Stop is not called again. A transform the lookup does not find is skipped.
        /// </summary>
        private void RestoreState()
        {
            var element = this.Element;

            element.Opacity = this._orignalOpacity;

            var translateTransform = element.RenderTransformGetChild<TranslateTransform>();

            if (translateTransform != null)
            {
                translateTransform.X = this._orignalX;
                translateTransform.Y = this._orignalY;
            }

            var scaleTransform = element.RenderTransformGetChild<ScaleTransform>();

            if (scaleTransform != null)
            {
                scaleTransform.ScaleX = this._orignalScaleX;
                scaleTransform.ScaleY = this._orignalScaleY;
            }

            var rotateTransform = element.RenderTransformGetChild<RotateTransform>();

            if (rotateTransform != null)
            {
                rotateTransform.Angle = this._orignalRotateAngle;
                rotateTransform.CenterX = this._orignalRotateCenterX;
                rotateTransform.CenterY = this._orignalRotateCenterY;
            }

            var skewTransform = element.RenderTransformGetChild<SkewTransform>();

            if (skewTransform != null)
            {
                skewTransform.AngleX = this._orignalSkewAngleX;
                skewTransform.AngleY = this._orignalSkewAngleY;
            }
        }

        /// <summary>
        /// Mirrors RestoreState field for field, so a value added to one needs adding to the other.
        /// </summary>
        private void SaveOrignalState()
        {
            var element = this.Element;

            this._orignalOpacity = element.Opacity;

            var translateTransform = element.RenderTransformGetChild<TranslateTransform>();

            if (translateTransform != null)
            {
                this._orignalX = translateTransform.X;
                this._orignalY = translateTransform.Y;
            }

            var scaleTransform = element.RenderTransformGetChild<ScaleTransform>();

            if (scaleTransform != null)
            {
                this._orignalScaleX = scaleTransform.ScaleX;
                this._orignalScaleY = scaleTransform.ScaleY;
            }

            var rotateTransform = element.RenderTransformGetChild<RotateTransform>();

            if (rotateTransform != null)
            {
                this._orignalRotateAngle = rotateTransform.Angle;
                this._orignalRotateCenterX = rotateTransform.CenterX;
                this._orignalRotateCenterY = rotateTransform.CenterY;
            }

            var skewTransform = element.RenderTransformGetChild<SkewTransform>();

            if (skewTransform != null)
            {
                this._orignalSkewAngleX = skewTransform.AngleX;
                this._orignalSkewAngleY = skewTransform.AngleY;
            }
        }

        private void SetRenderTransform()
        {
            var element = this.Element;

            // A single non-identity transform that is not a group is left untouched. A null,
            // identity or grouped transform is replaced by a new group.
            if ((element.RenderTransform != null)
                &&
                (element.RenderTransform != Transform.Identity)
                &&
                (!(element.RenderTransform is TransformGroup))
                )
            {
                return;
            }
            // When the old transform is a group, the scale, skew, rotate and translate children
            // that GetTransform returns are reused, so their values survive. Any other children
            // are not carried into the new group.
            var transform = element.RenderTransform as TransformGroup;
            var transformGroup = new TransformGroup();

            var scaleTransform = (transform == null) ? new ScaleTransform() : (transform.GetTransform<ScaleTransform>() ?? new ScaleTransform());

            // Children go in scale, skew, rotate, translate order. A TransformGroup applies them
            // in that order, so the translation itself is not scaled or rotated.
            transformGroup.Children.Add(scaleTransform);

            var skewTransform = (transform == null) ? new SkewTransform() : (transform.GetTransform<SkewTransform>() ?? new SkewTransform());

            transformGroup.Children.Add(skewTransform);

            var rotateTransform = (transform == null) ? new RotateTransform() : (transform.GetTransform<RotateTransform>() ?? new RotateTransform());

            transformGroup.Children.Add(rotateTransform);

            var translateTransform = (transform == null) ? new TranslateTransform() : (transform.GetTransform<TranslateTransform>() ?? new TranslateTransform());

            transformGroup.Children.Add(translateTransform);

            // Scaling, skewing and rotating then happen about the element's centre; any origin set
            // before is overwritten.
            element.RenderTransformOrigin = new Point(0.5, 0.5);
            element.RenderTransform = transformGroup;
        }
    }
}
