using System;

namespace ElementSprite
{
	/// <summary>
	/// 定义转移动作帧的基本结构
	/// </summary>
	public class TranslateAction : SpriteAction
	{
		/// <summary>
		/// 获取或设置在 X 轴上平移的大小
		/// </summary>
		public Double X
		{
			get { return _x; }
			set { _x = value; }
		}
		/// <summary>
		/// NaN means this axis is not set by the action and is skipped.
		/// </summary>
		private Double _x = Double.NaN;

		/// <summary>
		/// 获取或设置在 Y 轴上平移的大小
		/// </summary>
		public Double Y
		{
			get { return _y; }
			set { _y = value; }
		}
		private Double _y = Double.NaN;
	}
}
