/*
 * Presents a string-valued SetzbareVariable as a bool, converting with Tools.GetBool on read and
 * Tools.GetString on write, so the value is stored only in the wrapped variable.
 */
namespace Utils
{
	public class SetzbareBoolVariable : SetzbareVariable<bool>
	{
		private SetzbareVariable<string> main;

		public SetzbareBoolVariable(SetzbareVariable<string> main)
		{
			this.main = main;
		}

		/// <summary>
		/// Because new hides the base property, code that reads Value through a
		/// SetzbareVariable&lt;bool&gt; reference gets the base property and bypasses main.
		/// </summary>
		public new bool Value
		{
			get
			{
				return Tools.GetBool(main.Value);
			}
			set
			{
				main.Value = Tools.GetString(value);
			}
		}
	}
}
