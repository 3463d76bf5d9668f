using System;
using System.IO;
using System.Text;
namespace LanmeNia
{
	/// <summary>
	/// These are process-wide buffers. sbOut holds short messages and sbLog holds detailed ones.
	/// All access goes through _busy.
	/// </summary>
	public static class MiracleObject
	{
		//StringBuilder append ettiğimiz yerleri string seklıne donuştururken
		//sıkıntı oluyor buyuk objelerde.Boyle sık sık donuşturme olmaz mı diye
		//soylendım.Kendisinı yenılıyor.
		private static StringBuilder sbLog = new StringBuilder("",10000);
		private static StringBuilder sbOut = new StringBuilder("",10000);

		public static bool _stopProcess = false;

		public static object _busy=new object();

		/// <summary>
		/// Gerçek zamanlı olarak Log Penceresi ...Hem de donmadan...
		/// </summary>
		[NonSerializedAttribute]
		public static ILogViewer _logViewer=null;
		[NonSerializedAttribute]
		public static IStatusViewer _statusViewer=null;

		public static void AddErr(string sout, string slog)
		{
			try
			{
				lock(_busy)
				{
					sbOut.Append(sout+"\n");
					sbLog.Append(sout + slog+ "\n");
					// The viewer runs while _busy is held, so it must not wait on another thread
					// that logs here.
					if(_logViewer != null)
						_logViewer.AddLog(sout + slog);
				}
			}
			catch{}// Herhangi bir problem olursa, ex probleminide yutarız.
		}

		public static void ClearErrors()
		{
			try
			{
				lock(_busy)
				{
					// Remove empties the builders but keeps their capacity.
					sbOut.Remove(0,sbOut.Length);
					sbLog.Remove(0,sbLog.Length);
				}
			}
			catch{}// Herhangi bir problem olursa, ex probleminide yutarız.
		}

		public static void AddLog(string s)
		{
			lock(_busy)
			{
				// Null messages are dropped, but the overload taking sender needs sender to be
				// non-null.
				if(s==null)return;
				sbLog.Append(s+"\n");
				if(_logViewer != null)
					_logViewer.AddLog(s);
			}
		}
		public static void AddLog(object sender, string s)
		{
			lock(_busy)
			{
				sbLog.Append(s + " (" + sender.ToString() + ")\n");
				if(_logViewer != null)
					_logViewer.AddLog(sender.ToString() + s);
			}
		}
		public static void SetStatus(string sStatus)
		{
			lock(_busy)
			{
				if(_statusViewer != null)
					_statusViewer.SetStatus(sStatus);
			}
		}
		public static string StrOut
		{
			get{lock(_busy){return sbOut.ToString();}}
		}
		public static string StrLog
		{
			get{lock(_busy){return sbLog.ToString();}}
		}
		
		/// <summary>
		/// This overwrites path, and failures are swallowed. The lock keeps new messages out until
		/// the write ends.
		/// </summary>
		public static void SaveLog(string path)
		{
			lock(_busy)
			{
				try
				{
					using(StreamWriter s = new StreamWriter(path))
						s.Write(sbLog.ToString());
				}
				catch{}
			}
		}
	}
}
