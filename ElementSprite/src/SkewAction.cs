using System;

namespace ElementSprite
{
	/// <summary>
	/// 定义扭斜动作帧的基本结构
	/// </summary>
	public class SkewAction : SpriteAction
	{
		/// <summary>
		/// 获取或设置沿 X 轴扭斜角度的大小
		/// </summary>
		public Double AngleX
		{
			get { return _angleX; }
			set { _angleX = value; }
		}
		/// <summary>
		/// NaN means this axis is not set by the action and is skipped.
		/// </summary>
		private Double _angleX = Double.NaN;

		/// <summary>
		/// 获取或设置沿 Y 轴扭斜角度的大小
		/// </summary>
		public Double AngleY
		{
			get { return _angleY; }
			set { _angleY = value; }
		}
		private Double _angleY = Double.NaN;
	}
}
