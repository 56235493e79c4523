using System;
using System.Windows.Media.Animation;

namespace ElementSprite
{
	/// <summary>
	/// 定义脚本片段中动作帧的基本结构
	/// </summary>
	public class SpriteAction
	{
		/// <summary>
		/// 获取或设置动作帧的链接方式
		/// </summary>
		public LinkModes LinkMode { get; set; }

		/// <summary>
		/// 获取或设置动作帧的发生时间点
		/// </summary>
		public KeyTime Time
		{
			get { return _keyTime; }
			set { _keyTime = value; }
		}
		/// <summary>
		/// Defaults to zero so an action with no time set starts the stage.
		/// </summary>
		private KeyTime _keyTime = TimeSpan.Zero;

		/// <summary>
		/// 获取或设置动画动作的插值算法
		/// </summary>
		public EasingFunctionBase Easing { get; set; }
	}
}
