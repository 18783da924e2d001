using System;
using System.Text;

using NLog;

namespace ACDMiniClient
{
	internal class MCEventHandler
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
        private static string LastEvent = "";

        internal static bool HandleMCEvent(object e, string program)
		{
			if ( e == null || program == null)
				return false;
			var arg = e as string;
			if (arg != null)
			{
				var lastEvent = LastEvent;
				LastEvent = arg;
				if (lastEvent == arg || string.IsNullOrWhiteSpace(arg))
					return false;

				String[] arrMsg = arg.Split(new char[] { '#' });
				if (arrMsg.Length < 3)
				{
					logger.Error("Wrong MCEvent format - '{0}'", arg);
					return false;
				}
				if (long.TryParse(arrMsg[0], out long uxEventTime))
				{
					var dto = DateTimeOffset.FromUnixTimeMilliseconds(uxEventTime);
					var dt = dto.LocalDateTime;
					var secondsSince = System.Math.Round(System.Math.Abs((DateTime.Now - dt).TotalSeconds));

					logger.Info("MCEvent {0} at:{1}, diff:{2}", arg, dt.ToString("yyyy-MM-dd HH:mm:ss.fff"), secondsSince);
					if (secondsSince > 20)
					{
						logger.Error("Too old MCEvent '{0}'", arg);
						return false;
					}

					var url = arrMsg.Length >= 3 ? arrMsg[2] : "";
					logger.Info("Run {0} {1}", program, url);
					string cmdOut = WinExp.ExecWithStdOut(program, QuoteArgument(url), 10000);
					logger.Info("\n{0}", cmdOut);
					return true;
				}
				logger.Error("Wrong datetime in MCEvent '{0}'", arg);
            }
			return false;
		}

		// Wraps a value as one command-line argument following the Windows argv parsing rules.
		private static string QuoteArgument(string arg)
		{
			if (string.IsNullOrEmpty(arg))
				return "";
			var sb = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char c in arg)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
				backslashes = 0;
				sb.Append(c);
			}
			sb.Append('\\', backslashes * 2);
			sb.Append('"');
			return sb.ToString();
		}
	}
}
