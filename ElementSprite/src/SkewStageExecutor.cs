/*
 * Keeps the SkewTransform inside the element's TransformGroup in step with a skew stage. It
 * records both angles when a run starts. On a natural finish it either restores them, for an
 * auto-reversing stage, or applies the last angles the actions set. On a manual stop it assigns
 * each angle its own current value. Every hook returns early when the TransformGroup holds no
 * SkewTransform.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ElementSprite
{
	/// <summary>
	/// SkewStage executor
	/// </summary>
	internal sealed class SkewStageExecutor: ActionStageExecutor
	{
		#region Field

		private Double _orignalAngleX;
		private Double _orginalAngleY;

		#endregion
		#region Constructors

		public SkewStageExecutor(FrameworkElement element)
			: base(element)
		{
		}

		#endregion
		#region Inner

		protected override void SaveOrignalState()
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<SkewTransform>();
			// With no SkewTransform present, the recorded angles are left as they were.
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<SkewTransform>(index);
			_orignalAngleX = transform.AngleX;
			_orginalAngleY = transform.AngleY;
		}

		protected override void HoldState()
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<SkewTransform>();
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<SkewTransform>(index);
			transform.AngleX = transform.AngleX;
			transform.AngleY = transform.AngleY;
		}

		protected override void CompleteState(ActionStage stage)
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<SkewTransform>();
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<SkewTransform>(index);
			if (stage.AutoReverse)
			{
				// Restored because an auto-reversing stage ends at its starting angles.
				transform.AngleX = _orignalAngleX;
				transform.AngleY = _orginalAngleY;
			}
			else
			{
				var angleX = Double.NaN;
				var angleY = Double.NaN;
				var skewStage = stage as SkewStage;
				// The walk from the last action picks each angle from the latest action that sets
				// it. For example, {AngleX 10, AngleY 5} then {AngleY 20} give AngleX 10 and
				// AngleY 20, and an axis no action sets keeps its current angle.
				foreach (var action in skewStage.Actions.Reverse())
				{
					if (!Double.IsNaN(action.AngleX) && Double.IsNaN(angleX)) angleX = action.AngleX;
					if (!Double.IsNaN(action.AngleY) && Double.IsNaN(angleY)) angleY = action.AngleY;
					if (!Double.IsNaN(angleX) && !Double.IsNaN(angleY)) break;
				}
				if (!Double.IsNaN(angleX)) transform.AngleX = angleX;
				if (!Double.IsNaN(angleY)) transform.AngleY = angleY;
			}
		}

		#endregion
	}
}
