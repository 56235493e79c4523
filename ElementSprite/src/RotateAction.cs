using System;

namespace ElementSprite
{
	/// <summary>
	/// 定义旋转动作帧的基本结构
	/// </summary>
	public class RotateAction : SpriteAction
	{
		/// <summary>
		/// 获取或设置角度
		/// </summary>
		public Double Angle
		{
			get { return _angle; }
			set { _angle = value; }
		}
		/// <summary>
		/// NaN means this action leaves the angle unchanged; the centre values follow the same
		/// rule.
		/// </summary>
		private Double _angle = Double.NaN;

		/// <summary>
		/// 获取或设置 X 轴上的中心点
		/// </summary>
		public Double CenterX
		{
			get { return _centerX; }
			set { _centerX = value; }
		}
		private Double _centerX = Double.NaN;

		/// <summary>
		/// 获取或设置 Y 轴上的中心点
		/// </summary>
		public Double CenterY
		{
			get { return _centerY; }
			set { _centerY = value; }
		}
		private Double _centerY = Double.NaN;
	}
}
