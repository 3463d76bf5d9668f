namespace LanmeNia
{
	/// <summary>
	/// Log Viewer
	/// </summary>
	public interface ILogViewer
	{
		/// <summary>
		/// MiracleObject calls this under its lock, once per message, without a trailing newline.
		/// </summary>
		void AddLog(string log);
	}
}
