/*
 * Links one colour value to a gate index. Name is always empty, and ToString always returns the
 * text "empty".
 */
using System;
using System.Text;

namespace SELRODEX.Kaluza.Core.Protocol
{
	public class XLPrecedence : IPrecedence
	{
		private Nullable<Int32> _Color;
		private Nullable<Int32> _Pointer;

		public Nullable<Int32> Color
		{
			get { return (_Color); }
			internal set { _Color = value; }
		}

		public String Name
		{
			get { return (String.Empty); }
		}

		public Nullable<Int32> Pointer
		{
			get { return (_Pointer); }
			internal set { _Pointer = value; }
		}

		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();

			if (sb.Length <= 0)
				sb.Append("empty");

			return (sb.ToString());
		}
	}
}
