/*
 * Toast length choices; None is zero and so is the default value.
 */
namespace TorlaDex.UI.CustomControls
{
	public enum IOSToastType
	{
		None,
		Short,
		Long
	}
}
