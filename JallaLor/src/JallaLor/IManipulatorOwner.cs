namespace JallaLor
{
	/// <summary>
	/// An object that holds the manipulator of a job or of a part of it.
	/// </summary>
	public interface IManipulatorOwner
	{
		Hit.MDataManipulator Manipulator { get; set; }
	}
}
