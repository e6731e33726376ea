/*
 * Code-behind for the wizard view that adds an Outlook calendar timeline. The constructor only
 * loads the markup-defined layout, and all other behaviour comes from the ViewControl base.
 */
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddOutlookCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
