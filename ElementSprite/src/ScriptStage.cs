/*
 * Groups one stage each for opacity, translate, scale, rotate and skew, created with the object;
 * the getters always return those same instances and have no setters.
 */
namespace ElementSprite
{
	public class ScriptStage : Stage
	{

		OpacityStage _opacity = new OpacityStage();
		public OpacityStage Opacity
		{
			get
			{
				return _opacity;
			}
		}
		TranslateStage _translate = new TranslateStage();

		public TranslateStage Translate
		{
			get
			{
				return _translate;
			}
		}

		ScaleStage _scale = new ScaleStage();

		public ScaleStage Scale
		{
			get
			{
				return _scale;
			}
		}

		RotateStage _rotate = new RotateStage();

		public RotateStage Rotate
		{
			get
			{
				return _rotate;
			}
		}

		SkewStage _skew = new SkewStage();

		public SkewStage Skew
		{
			get
			{
				return _skew;
			}
		}
	}
}
