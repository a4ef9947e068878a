/*
 * Base for AT command descriptors: subclasses supply the command text, and ToCmd adds the
 * formatted parameters and the optional CR and LF terminators to build the string to send.
 */
using System.Text;

namespace Common.Models.ATCommands
{
	public abstract class ATCommandInfo
	{
		public abstract string Name { get; }
		public abstract string CmdText { get; }
		public abstract string Target { get; }
		public virtual bool NeedCR => true;
		public virtual bool NeedLF => true;

		/// <summary>
		/// Parameters are joined after '=' with commas, and a null parameter becomes the text NULL.
		/// For example, CmdText "AT+X" with ToCmd(1, null) gives "AT+X=1,NULL\r\n".
		/// </summary>
		protected virtual StringBuilder FormatParameters(StringBuilder cmd, params object[] @params)
		{
			if (@params == null || @params.Length == 0) return cmd;

			cmd.Append('=');

			for (int i = 0; i < @params.Length; i++)
			{
				var param = @params[i];
				if (param == null) cmd.Append("NULL");
				else cmd.Append(param.ToString());

				if (i + 1 < @params.Length)
					cmd.Append(',');
			}

			return cmd;
		}

		public string ToCmd(params object[] @params)
		{
			var sb = new StringBuilder();
			sb.Append(CmdText);
			FormatParameters(sb, @params);
			if (NeedCR) sb.Append('\r');
			if (NeedLF) sb.Append('\n');
			return sb.ToString();
		}
	}
}
