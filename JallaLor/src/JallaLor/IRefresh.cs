namespace JallaLor
{
	/// <summary>
	/// Views that show a manipulator and are told when another view changed it. from is the view
	/// that made the change, so a receiver can skip passing it back.
	/// </summary>
	public interface IRefresh
	{
		void RefreshMnp(IRefresh from, Hit.MDataManipulator mnp);
	}
}
