/*
 * WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.ActiveHealth.UI.Bios
{
	public partial class BiosControl : UserControl
	{
		public BiosControl()
		{
			InitializeComponent();
		}
	}
}
