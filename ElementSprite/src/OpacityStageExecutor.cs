/*
 * Supplies the opacity stage's state hooks on the element's Opacity. It records Opacity when a run
 * starts. On a natural finish it sets either that recorded value or the last valid opacity among
 * the stage's actions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace ElementSprite
{
	/// <summary>
	/// OpacityStage executor
	/// </summary>
	internal sealed class OpacityStageExecutor : ActionStageExecutor
	{
		#region Field

		private Double _orignalOpacity;

		#endregion
		#region Constructors

		public OpacityStageExecutor(FrameworkElement element)
			: base(element)
		{
		}

		#endregion
		#region Inner

		protected override void HoldState()
		{
			var element = Element;
			element.Opacity = element.Opacity;
		}

		protected override void CompleteState(ActionStage stage)
		{
			var element = Element;
			// An auto-reversing stage ends where it began, so the opacity recorded at the start is
			// restored.
			if (stage.AutoReverse) element.Opacity = _orignalOpacity;
			else
			{
				var opacityStage = stage as OpacityStage;
				var opacity = Double.NaN;
				// Walks from the last action backwards and takes the first non-NaN opacity; for
				// example, 0.2, 0.8, NaN gives 0.8. When every action is NaN, Opacity is left
				// unchanged.
				foreach (var action in opacityStage.Actions.Reverse())
					if (!Double.IsNaN(action.Opacity))
					{
						opacity = action.Opacity;
						break;
					}
				if(!Double.IsNaN(opacity)) element.Opacity = opacity;
			}
		}

		protected override void SaveOrignalState()
		{
			_orignalOpacity = Element.Opacity;
		}

		#endregion
	}
}
