namespace ControlBase
{
	/// <summary>
	/// What a masked text input lets through: Number whole numbers (a leading minus allowed),
	/// UNSIGNED digits only, Decimal numbers with one decimal separator.
	/// </summary>
	public enum Mask
	{
		None,
		Number,
		Num = Number,
		UNSIGNED,
		Decimal,
	}
}
