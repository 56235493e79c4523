using System;

namespace ElementSprite
{
	/// <summary>
	/// 定义拉伸动作帧的基本结构
	/// </summary>
	public class ScaleAction : SpriteAction
	{
		/// <summary>
		/// 获取或设置 X 轴上的比例因数
		/// </summary>
		public Double ScaleX
		{
			get { return _scaleX; }
			set { _scaleX = value; }
		}
		/// <summary>
		/// NaN means this axis is not set by the action and is skipped.
		/// </summary>
		private Double _scaleX = Double.NaN;

		/// <summary>
		/// 获取或设置 Y 轴上的比例因数
		/// </summary>
		public Double ScaleY
		{
			get { return _scaleY; }
			set { _scaleY = value; }
		}
		private Double _scaleY = Double.NaN;
	}
}
