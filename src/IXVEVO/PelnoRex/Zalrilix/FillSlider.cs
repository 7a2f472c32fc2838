/*
 * Slider whose default style is keyed to FillSlider, so a theme can give it a template of its own.
 */
using System.Windows.Controls.Primitives;
using System.Windows;

namespace IXVEVO.PelnoRex.Zalrilix
{
	public class FillSlider : System.Windows.Controls.Slider
	{
		static FillSlider()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FillSlider), new FrameworkPropertyMetadata(typeof(FillSlider)));
		}
	}
}
