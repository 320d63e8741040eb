/*
 * Holds a named string value whose setter goes through BindableBase.SetValue. The two-argument
 * constructor assigns the field directly and bypasses SetValue.
 */
using CalvoMex.MVVM;

namespace CalvoMex.Data
{
	public class Setting : BindableBase
	{
		private string _value;

		public string Name { get; }
		public string Value
		{
			get { return _value; }
			set { SetValue(ref _value, value); }
		}

		public Setting(string name)
		{
			Name = name;
		}

		public Setting(string name, string val)
		{
			Name = name;
			_value = val;
		}
	}
}
