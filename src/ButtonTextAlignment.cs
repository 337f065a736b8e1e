/*
 * Lists the alignment choices for button text, including a default option.
 */
namespace CalsaBex
{
	public enum ButtonTextAlignment
	{
		ALIGN_DEFAULT,
		ALIGN_LEFT,
		ALIGN_CENTER,
		ALIGN_RIGHT
	}
}
