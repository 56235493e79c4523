/*
 * Runs one action stage as a WPF storyboard on the target element and exposes the run as a
 * Task<Boolean>. ExecuteAsync builds the storyboard, lets the subclass record the element's
 * starting values through SaveOrignalState, and begins it. Pause, Resume and Stop all act on that
 * same stored storyboard. A natural finish goes through OnStoryboardCompleted into Stop, which
 * applies the final state and resolves the task with true. A manual Stop holds the current state
 * and resolves the task with false.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

namespace ElementSprite
{
	/// <summary>
	/// 动作片段演技派
	/// </summary>
	internal class ActionStageExecutor : StageExecutor
	{
		#region Field

		private ActionStage _stage;
		private TaskCompletionSource<Boolean> _taskSrc;
		private Storyboard _storyboard;
		/// <summary>
		/// True only while OnStoryboardCompleted's call to Stop runs; it makes Stop pick
		/// CompleteState over HoldState and becomes the task result.
		/// </summary>
		private Boolean _completeState;

		#endregion
		#region State

		private ExecutorStates _state;

		public override ExecutorStates State { get { return _state; } }

		#endregion
		#region Constructors

		public ActionStageExecutor(FrameworkElement element)
			: base(element)
		{
		}

		#endregion
		#region ExecuteAsync

		public Task<Boolean> ExecuteAsync(ActionStage stage)
		{
			// A run still in progress is stopped first, so its task resolves before this run
			// replaces the fields.
			if (State != ExecutorStates.Idle) Stop();
			var element = Element;
			var storyboard = stage.GenerateStoryboard(element);
			// With nothing to animate, the task is returned already completed with true, and the
			// state and saved values are left untouched.
			if (storyboard == null || storyboard.Children.Count == 0)
				return Task.FromResult(true);
			_state = ExecutorStates.Executing;
			SaveOrignalState();
			_stage = stage;
			_taskSrc = new TaskCompletionSource<Boolean>();
			_storyboard = storyboard;
			_storyboard.Completed += OnStoryboardCompleted;
			// Beginning the storyboard as controllable is what lets Pause, Resume and Remove act
			// on it later through the element.
			try { _storyboard.Begin(element, true); }
			catch (Exception ex)
			{
				// Every field is reset before the exception is set, so the executor is Idle again
				// when callers observe the fault.
				_storyboard.Completed -= OnStoryboardCompleted;
				var src = _taskSrc;
				_taskSrc = null;
				_storyboard = null;
				_stage = null;
				_state = ExecutorStates.Idle;
				src.SetException(ex);
				return src.Task;
			}
			return _taskSrc.Task;
		}

		#endregion
		#region Defines

		public override void Pause()
		{
			if (State != ExecutorStates.Executing) return;
			_storyboard.Pause(Element);
			_state = ExecutorStates.Paused;
		}

		public override void Resume()
		{
			if (State != ExecutorStates.Paused) return;
			_storyboard.Resume(Element);
			_state = ExecutorStates.Executing;
		}

		public override void Stop()
		{
			if (State == ExecutorStates.Idle) return;
			// Unhooked so this storyboard's Completed event no longer routes into Stop after the
			// run has ended.
			_storyboard.Completed -= OnStoryboardCompleted;
			_storyboard.Remove(Element);
			if (_completeState) CompleteState(_stage);
			else HoldState();
			_state = ExecutorStates.Idle;
			// The task source is captured, and the fields are cleared with the state already Idle,
			// before SetResult, because continuations may run synchronously inside SetResult and
			// start a new run.
			var src = _taskSrc;
			_storyboard = null;
			_taskSrc = null;
			_stage = null;
			src.SetResult(_completeState);
		}

		#endregion
		#region Inner

		/// <summary>
		/// 让元素保持当前状态
		/// </summary>
		/// <remarks>
		/// 该方法对于 Opacity 无效, 因为修改 Opacity 的属性值会结束当前 Opacity 的 Animation, 并立即运行 New 的 Animation.
		/// </remarks>
		protected virtual void HoldState()
		{
		}

		/// <summary>
		/// 让元素转入动画的最后状态
		/// </summary>
		/// <param name="stage"></param>
		protected virtual void CompleteState(ActionStage stage)
		{
		}

		protected virtual void SaveOrignalState()
		{
		}

		#endregion
		#region EventHandlers

		private void OnStoryboardCompleted(Object sender, EventArgs e)
		{
			_completeState = true;
			Stop();
			_completeState = false;
		}

		#endregion
	}
}
