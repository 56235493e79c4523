/*
 * Holds an ordered list of ScriptStage objects; NextStage appends a new one and returns it for
 * configuring.
 */
using System.Collections.Generic;

namespace ElementSprite
{
	public class Script : Stage
	{

		List<ScriptStage> _stages = new List<ScriptStage>();
		public ICollection<ScriptStage> Stages
		{
			get
			{
				return this._stages;
			}
		}
		public ScriptStage NextStage()
		{
			var stage = new ScriptStage();
			this.Stages.Add(stage);
			return stage;
		}
	}
}
