using System.Windows;
using System.Windows.Controls;

namespace SydaRo.Resources.UserControls
{
	/// <summary>
	/// Interaction logic for SchedulePopup.xaml
	/// </summary>
	public partial class SchedulePopup : UserControl
	{
		/// <summary>
		/// Builds the reminder popup's named elements; ProductView fills stpReminderOptions at
		/// runtime, replacing the opt1 placeholder.
		/// </summary>
		public SchedulePopup()
		{
			this.InitializeComponent();
		}
	}
}
