/*
 * Runs a script stage by driving five channel executors on the same element, one each for opacity,
 * translate, scale, rotate and skew. Each pass starts every channel that has actions and is not
 * claimed by a newer call, waits for all of them, then uses the stage's RepeatBehavior to decide
 * whether to go again. Per-channel timestamps record which call last started each channel, and the
 * _isStoped flag lets Stop end the loop. State, Pause, Resume and Stop combine or forward to the
 * five children.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

namespace ElementSprite
{
	/// <summary>
	/// ScriptStage executor
	/// </summary>
	internal class ScriptStageExecutor : StageExecutor
	{
		#region State

		private Boolean _isStoped;

		public override ExecutorStates State
		{
			get
			{
				// Executing wins over Paused: one running child makes the whole script report
				// Executing even while others are paused.
				if (_opacityExecutor.State == ExecutorStates.Executing
					|| _translateExecutor.State == ExecutorStates.Executing
					|| _scaleExecutor.State == ExecutorStates.Executing
					|| _rotateExecutor.State == ExecutorStates.Executing
					|| _skewExecutor.State == ExecutorStates.Executing) return ExecutorStates.Executing;
				if (_opacityExecutor.State == ExecutorStates.Paused
					|| _translateExecutor.State == ExecutorStates.Paused
					|| _scaleExecutor.State == ExecutorStates.Paused
					|| _rotateExecutor.State == ExecutorStates.Paused
					|| _skewExecutor.State == ExecutorStates.Paused) return ExecutorStates.Paused;
				return ExecutorStates.Idle;
			}
		}

		#endregion
		#region Actor

		/// <summary>
		/// Each timestamp holds the value passed by the call that last started its channel. A call
		/// with a smaller timestamp skips that channel, while an equal one may restart it on its
		/// next pass.
		/// </summary>
		private Int64 _opacityTimestamp;
		private OpacityStageExecutor _opacityExecutor;
		private Int64 _translateTimestamp;
		private TranslateStageExecutor _translateExecutor;
		private Int64 _scaleTimestamp;
		private ScaleStageExecutor _scaleExecutor;
		private Int64 _rotateTimestamp;
		private RotateStageExecutor _rotateExecutor;
		private Int64 _skewTimestamp;
		private SkewStageExecutor _skewExecutor;

		#endregion
		#region Constructors

		public ScriptStageExecutor(FrameworkElement element)
			: base(element)
		{
			_opacityExecutor = new OpacityStageExecutor(element);
			_translateExecutor = new TranslateStageExecutor(element);
			_scaleExecutor = new ScaleStageExecutor(element);
			_rotateExecutor = new RotateStageExecutor(element);
			_skewExecutor = new SkewStageExecutor(element);
		}

		#endregion
		#region ExecuteAsync

		public async Task<Boolean> ExecuteAsync(ScriptStage stage, Int64 timestamp)
		{
			var loop = stage.RepeatBehavior;
			// A count of zero or less runs nothing and reports success without touching the
			// children.
			if (loop.HasCount && loop.Count <= 0) return true;
			_isStoped = false;
			// Paused channels are resumed before the new pass; any channel restarted below is
			// stopped first by its own ExecuteAsync.
			if (State == ExecutorStates.Paused) Resume();
			var passCount = 0;
			while (true)
			{
				var taskList = new List<Task<Boolean>>();
				// Opacity
				if (stage.Opacity.Actions.Count > 0 && _opacityTimestamp <= timestamp)
				{
					_opacityTimestamp = timestamp;
					taskList.Add(_opacityExecutor.ExecuteAsync(stage.Opacity));
				}
				// Translate
				if (stage.Translate.Actions.Count > 0 && _translateTimestamp <= timestamp)
				{
					_translateTimestamp = timestamp;
					taskList.Add(_translateExecutor.ExecuteAsync(stage.Translate));
				}
				// Scale
				if (stage.Scale.Actions.Count > 0 && _scaleTimestamp <= timestamp)
				{
					_scaleTimestamp = timestamp;
					taskList.Add(_scaleExecutor.ExecuteAsync(stage.Scale));
				}
				// Rotate
				if (stage.Rotate.Actions.Count > 0 && _rotateTimestamp <= timestamp)
				{
					_rotateTimestamp = timestamp;
					taskList.Add(_rotateExecutor.ExecuteAsync(stage.Rotate));
				}
				// Skew
				if (stage.Skew.Actions.Count > 0 && _skewTimestamp <= timestamp)
				{
					_skewTimestamp = timestamp;
					taskList.Add(_skewExecutor.ExecuteAsync(stage.Skew));
				}
				// Stop
				if (taskList.Count == 0) return passCount > 0;
				// A child task that faults, for example when its storyboard fails to begin, makes
				// this await rethrow.
				await Task.WhenAll(taskList);
				++passCount;
				// Stop sets this flag before stopping the children, so it is already true when
				// their tasks resolve with false.
				if (_isStoped) return false;
				// Count may be fractional: with a Count of 2.5 the loop ends after the third pass.
				if (loop.HasCount && passCount >= loop.Count) return true;
				// A duration-based RepeatBehavior runs a single pass; only a Forever behavior
				// keeps looping until Stop is called or no channel remains.
				if (loop.HasDuration) return true;
			}
		}

		#endregion
		#region Defines

		public override void Pause()
		{
			// Each child ignores Pause or Resume when it is not in the matching state, so
			// forwarding to all five needs no check here.
			_opacityExecutor.Pause();
			_translateExecutor.Pause();
			_scaleExecutor.Pause();
			_rotateExecutor.Pause();
			_skewExecutor.Pause();
		}

		public override void Resume()
		{
			_opacityExecutor.Resume();
			_translateExecutor.Resume();
			_scaleExecutor.Resume();
			_rotateExecutor.Resume();
			_skewExecutor.Resume();
		}

		public override void Stop()
		{
			// Set before the children stop, because stopping them completes the awaited tasks.
			_isStoped = true;
			_opacityExecutor.Stop();
			_translateExecutor.Stop();
			_scaleExecutor.Stop();
			_rotateExecutor.Stop();
			_skewExecutor.Stop();
		}

		#endregion
	}
}
