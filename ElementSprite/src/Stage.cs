/*
 * Holds the repeat and auto-reverse settings shared by all stages; the default plays once without
 * reversing.
 */
using System.Windows.Media.Animation;

namespace ElementSprite
{
	public class Stage
	{
		RepeatBehavior _repeatBehavior = new RepeatBehavior(1);
		public RepeatBehavior RepeatBehavior
		{
			get { return this._repeatBehavior; }
			set { this._repeatBehavior = value; }
		}

		bool _autoReverse = false;

		public bool AutoReverse
		{
			get { return _autoReverse; }
			set { _autoReverse = value; }
		}

		/// <summary>
		/// Returns Stage, so chaining after this call continues only with Stage members.
		/// </summary>
		public Stage Repeat(int count)
		{
			this.RepeatBehavior = new RepeatBehavior(count);
			return this;
		}

		public Stage Repeat(System.TimeSpan duration)
		{
			this.RepeatBehavior = new RepeatBehavior(duration);
			return this;
		}

		public Stage Reverse()
		{
			this._autoReverse = true;
			return this;
		}
	}
}
