/*
 * Keeps the ScaleTransform inside the element's TransformGroup in step with a scale stage. It
 * records both factors when a run starts. On a natural finish it restores them for an
 * auto-reversing stage, or else applies the last factors the actions set. On a manual stop it
 * assigns each factor its own current value. The hooks return early when the element has no
 * ScaleTransform in a TransformGroup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ElementSprite
{
	/// <summary>
	/// ScaleStage executor
	/// </summary>
	internal sealed class ScaleStageExecutor: ActionStageExecutor
	{
		#region Field

		private Double _orignalScaleX;
		private Double _orginalScaleY;

		#endregion
		#region Constructors

		public ScaleStageExecutor(FrameworkElement element)
			: base(element)
		{
		}

		#endregion
		#region Inner

		protected override void SaveOrignalState()
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<ScaleTransform>();
			// With no ScaleTransform found, the recorded factors keep their earlier values.
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<ScaleTransform>(index);
			_orignalScaleX = transform.ScaleX;
			_orginalScaleY = transform.ScaleY;
		}

		protected override void HoldState()
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<ScaleTransform>();
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<ScaleTransform>(index);
			transform.ScaleX = transform.ScaleX;
			transform.ScaleY = transform.ScaleY;
		}

		protected override void CompleteState(ActionStage stage)
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<ScaleTransform>();
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<ScaleTransform>(index);
			if (stage.AutoReverse)
			{
				// Restored because an auto-reversing stage ends at its starting factors.
				transform.ScaleX = _orignalScaleX;
				transform.ScaleY = _orginalScaleY;
			}
			else
			{
				var scaleX = Double.NaN;
				var scaleY = Double.NaN;
				var scaleStage = stage as ScaleStage;
				// ScaleX and ScaleY are taken independently from the latest action that sets each
				// one, and the walk stops once both are found. For example, {ScaleX 2, ScaleY 3}
				// then {ScaleX 0.5} give ScaleX 0.5 and ScaleY 3.
				foreach (var action in scaleStage.Actions.Reverse())
				{
					if (!Double.IsNaN(action.ScaleX) && Double.IsNaN(scaleX)) scaleX = action.ScaleX;
					if (!Double.IsNaN(action.ScaleY) && Double.IsNaN(scaleY)) scaleY = action.ScaleY;
					if (!Double.IsNaN(scaleX) && !Double.IsNaN(scaleY)) break;
				}
				if (!Double.IsNaN(scaleX)) transform.ScaleX = scaleX;
				if (!Double.IsNaN(scaleY)) transform.ScaleY = scaleY;
			}
		}

		#endregion
	}
}
