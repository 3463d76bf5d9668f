namespace LanmeNia
{
	/// <summary>
	/// İşlem sırasındaki durumu göstermek için.
	/// </summary>
	public interface IStatusViewer
	{
		/// <summary>
		/// This is called under MiracleObject's lock. Only the latest text is passed, and nothing
		/// is buffered.
		/// </summary>
		void SetStatus(string sStatus);
	}
}
