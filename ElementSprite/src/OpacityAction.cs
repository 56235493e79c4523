using System;

namespace ElementSprite
{
	/// <summary>
	/// 定义透明度帧的基本结构
	/// </summary>
	public class OpacityAction : SpriteAction
	{
		/// <summary>
		/// 获取或设置透明度值
		/// </summary>
		/// <remarks>
		/// 为 Double.NaN 则无效
		/// </remarks>
		public Double Opacity
		{
			get { return _opacity; }
			set { _opacity = value; }
		}
		/// <summary>
		/// Defaults to 1 (fully opaque), unlike the other action values, which default to NaN
		/// meaning "not set".
		/// </summary>
		private Double _opacity = 1;
	}
}
