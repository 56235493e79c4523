using System.Windows;
using System.Windows.Media.Animation;

namespace ElementSprite
{
	/// <summary>
	/// 动画演员
	/// </summary>
	/// <remarks>
	/// 用于执行动画片段指示的动作, 并返回动画片段的执行完毕后元素的状态.
    /// 如果动画片段要求元素执行到动画的最后状态执行完成, 则演员返回元素的动画最后重置后的状态(调整到执行动画之前的状态).
    /// 如果动画片段不要求执行到动画的最后状态执行完成, 则演员返回元素执行到动画最后的状态.
	/// </remarks>
	public abstract class StageExecutor
	{
		#region Element

		/// <summary>
		/// Target element; every storyboard call passes it as the containing object, so Pause,
		/// Resume and Stop must use the same one.
		/// </summary>
		private FrameworkElement _element;

		/// <summary>
		/// 获取执行脚本的目标元素
		/// </summary>
	    public FrameworkElement Element
		{
			get { return _element; }
			private set { _element = value; }
		}

		#endregion
		#region State

		/// <summary>
		/// 检索动画演员当前的状态
		/// </summary>
	    public abstract ExecutorStates State { get; }

		#endregion
		#region Constructors

		/// <summary>
		/// The element is fixed for the executor's lifetime; the setter is private, so subclasses
		/// cannot retarget it.
		/// </summary>
		public StageExecutor(FrameworkElement element)
		{
			Element = element;
		}

		#endregion
		#region Defines

		/// <summary>
		/// 暂停执行
		/// </summary>
		public abstract void Pause();

		/// <summary>
		/// 继续执行
		/// </summary>
		public abstract void Resume();

		/// <summary>
		/// 强制停止执行
		/// </summary>
		public abstract void Stop();

		#endregion
	}
}
