/*
 * Keeps the TranslateTransform inside the element's TransformGroup in step with a translate stage.
 * It records the X and Y offsets when a run starts. On a natural finish it restores them for an
 * auto-reversing stage, or else applies the last offsets the actions set. On a manual stop it
 * assigns each offset its own current value. Without a TranslateTransform in a TransformGroup,
 * nothing is read or written.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ElementSprite
{
	/// <summary>
	/// TranslateStage executor
	/// </summary>
	internal sealed class TranslateStageExecutor: ActionStageExecutor
	{
		#region Field

		private Double _orignalX;
		private Double _orginalY;

		#endregion
		#region Constructors

		public TranslateStageExecutor(FrameworkElement element)
			: base(element)
		{
		}

		#endregion
		#region Inner

		protected override void SaveOrignalState()
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<TranslateTransform>();
			// With no TranslateTransform found, the recorded offsets stay unchanged.
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<TranslateTransform>(index);
			_orignalX = transform.X;
			_orginalY = transform.Y;
		}

		protected override void HoldState()
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<TranslateTransform>();
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<TranslateTransform>(index);
			transform.X = transform.X;
			transform.Y = transform.Y;
		}

		protected override void CompleteState(ActionStage stage)
		{
			var element = Element;
			var index = element.RenderTransformIndexOf<TranslateTransform>();
			if (index < 0) return;
			var transform = element.RenderTransformGetChild<TranslateTransform>(index);
			if (stage.AutoReverse)
			{
				// Restored because an auto-reversing stage finishes at its starting offsets.
				transform.X = _orignalX;
				transform.Y = _orginalY;
			}
			else
			{
				var x = Double.NaN;
				var y = Double.NaN;
				var translateStage = stage as TranslateStage;
				// X and Y are resolved independently from the latest action that sets each one.
				// For example, {X 40, Y 10} then {X 0} give X 0 and Y 10.
				foreach (var action in translateStage.Actions.Reverse())
				{
					if(!Double.IsNaN(action.X) && Double.IsNaN(x)) x = action.X;
					if(!Double.IsNaN(action.Y) && Double.IsNaN(y)) y = action.Y;
					if(!Double.IsNaN(x) && !Double.IsNaN(y)) break;
				}
				if (!Double.IsNaN(x)) transform.X = x;
				if (!Double.IsNaN(y)) transform.Y = y;
			}
		}

		#endregion
	}
}
