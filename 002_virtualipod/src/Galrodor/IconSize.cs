namespace Galrodor
{
	/// <summary>
	/// IconSize enumeration.
	/// </summary>
	public enum IconSize : int{Large, Small, Shell};
}
