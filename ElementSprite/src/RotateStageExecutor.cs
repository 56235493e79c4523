/*
 * Keeps the RotateTransform inside the element's TransformGroup in step with a rotate stage. It
 * records angle and centre when a run starts. On a natural finish it restores them for an
 * auto-reversing stage, or else applies the last values the actions set. On a manual stop it
 * assigns each property its own current value. Without a RotateTransform in a TransformGroup,
 * every hook returns without doing anything.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ElementSprite
{
	/// <summary>
	/// RotateStage executor
	/// </summary>
	internal sealed class RotateStageExecutor: ActionStageExecutor
	{
		#region Field

		private Double _orignalAngle;
		private Double _orignalCenterX;
		private Double _orginalCenterY;

		#endregion
		#region Constructors

		public RotateStageExecutor(FrameworkElement element)
			: base(element)
		{
		}

		#endregion
		#region Inner

		protected override void SaveOrignalState()
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<RotateTransform>();
			// With no RotateTransform found, the recorded fields keep whatever they held before
			// this run.
			if(index < 0) return;
			var transform = element.RenderTransformGetChild<RotateTransform>(index);
			_orignalAngle = transform.Angle;
			_orignalCenterX = transform.CenterX;
			_orginalCenterY = transform.CenterY;
		}

		protected override void HoldState()
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<RotateTransform>();
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<RotateTransform>(index);
			// Each property is read and assigned back as a local value.
			transform.Angle = transform.Angle;
			transform.CenterX = transform.CenterX;
			transform.CenterY = transform.CenterY;
		}

		protected override void CompleteState(ActionStage stage)
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<RotateTransform>();
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<RotateTransform>(index);
			if (stage.AutoReverse)
			{
				// An auto-reversing stage returns to its start, so the values recorded by
				// SaveOrignalState are written back.
				transform.Angle = _orignalAngle;
				transform.CenterX = _orignalCenterX;
				transform.CenterY = _orginalCenterY;
			}
			else
			{
				var angle = Double.NaN;
				var centerX = Double.NaN;
				var centerY = Double.NaN;
				var rotateStage = stage as RotateStage;
				// Each of the three values is resolved separately from the latest action that sets
				// it, and the walk stops once all three are known. For example, actions {Angle 90,
				// CenterX 10} then {Angle 180} give angle 180 and centre X 10, and centre Y stays
				// as it was.
				foreach (var action in rotateStage.Actions.Reverse())
				{
					if(!Double.IsNaN(action.Angle) && Double.IsNaN(angle)) angle = action.Angle;
					if(!Double.IsNaN(action.CenterX) && Double.IsNaN(centerX)) centerX = action.CenterX;
					if(!Double.IsNaN(action.CenterY) && Double.IsNaN(centerY)) centerY = action.CenterY;
					if(!Double.IsNaN(angle) && !Double.IsNaN(centerX) && !Double.IsNaN(centerY)) break;
				}
				if (!Double.IsNaN(angle)) transform.Angle = angle;
				if (!Double.IsNaN(centerX)) transform.CenterX = centerX;
				if (!Double.IsNaN(centerY)) transform.CenterY = centerY;
			}
		}

		#endregion
	}
}
