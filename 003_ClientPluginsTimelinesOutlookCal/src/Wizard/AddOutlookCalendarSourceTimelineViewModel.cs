/*
 * A wizard page lets the user pick Outlook calendar folders, a title, an update interval in
 * seconds and whether to use categories, then saves them as an Outlook calendar timeline. On load
 * it reads every calendar folder from OutlookCalendarImporter and wraps each in a checkable item.
 * When a timeline is being edited, it also checks that timeline's calendars and copies its
 * settings into the bound properties. Moving on runs on the UI dispatcher, builds the timeline
 * from the checked items, and imports today's events as a test. On success it adds or updates the
 * timeline in the shared wizard state, and any failure keeps the user on the page.
 */
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;
        private string _updateInterval;
        private string _title;
        private List<OutlookCalendarModelItem> _outlookCalendars;
        private bool _connectionStatusVisible;
        private Exception _error;
        private bool _useCategories;

        /// <summary>
        /// Each setter below returns early on an equal value, so bindings are notified only on a
        /// real change.
        /// </summary>
        public string UpdateInterval
        {
            get
            {
                return _updateInterval;
            }

            set
            {
                if (_updateInterval == value)
                {
                    return;
                }

                _updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                if (_title == value)
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get
            {
                return _outlookCalendars;
            }

            set
            {
                if (_outlookCalendars == value)
                {
                    return;
                }

                _outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get
            {
                return _connectionStatusVisible;
            }

            set
            {
                if (_connectionStatusVisible == value)
                {
                    return;
                }

                _connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get { return _error; }

            set
            {
                if (_error == value)
                {
                    return;
                }

                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// This value is computed and has no setter, so OnViewLoaded raises its change notification
        /// after filling OutlookCalendars; before load the list is null and this returns false.
        /// </summary>
        public bool MultipleCalendars
        {
            get
            {
                return OutlookCalendars == null ? false : OutlookCalendars.Count > 1;
            }
        }

        public bool UseCategories
        {
            get
            {
                return _useCategories;
            }

            set
            {
                if (_useCategories == value)
                {
                    return;
                }

                _useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
            Name = Translation.Current["TimelinePlugin_OutlookCalendar_PluginName"];
            Title = Translation.Current["TimelinePlugin_OutlookCalendar_PluginName"];
            // The interval is kept as text for binding and read as whole seconds, so "300" becomes
            // a five-minute TimeSpan in TryAddTimeline.
            UpdateInterval = "300";
            HelpTopic = WebTopics.HelpAddOutlookTimeline;
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            // The list is rebuilt on every load, including reloads, so check marks set before a
            // reload are replaced by the defaults and the edited timeline's calendars.
            var outlookCalendarFolders = OutlookCalendarImporter.GetAllCalendarFolders();
            OutlookCalendars = outlookCalendarFolders.Select(a => new OutlookCalendarModelItem { OutlookCalendarFolder = a }).ToList();

            // A lone calendar is checked automatically, so the page can finish without the user
            // ticking anything.
            if (OutlookCalendars.Count() == 1)
            {
                OutlookCalendars[0].IsChecked = true;
            }

            if (State.EditedTimeline != null)
            {
                // The cast expects the edited timeline to be an OutlookCalendarTimeline; a stored
                // calendar id with no matching folder simply checks nothing.
                OutlookCalendars.Where(calendarFolderModelItem => ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.Any(calendar => calendar.OutlookCalendarId == calendarFolderModelItem.OutlookCalendarFolder.Id))
                    .Each(a => a.IsChecked = true);

                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["TimelinePlugin_OutlookCalendar_PluginName"] : State.EditedTimeline.DisplayName;
                // An edited five-minute interval comes back as "300".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
            }

            OnPropertyChanged(nameof(MultipleCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // The body is marshalled to the UI thread because it sets bound properties and changes
            // State; the returned task completes with its true or false result.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                // Empty or non-numeric text such as "abc" is reset to "300", which keeps int.Parse
                // in TryAddTimeline from throwing on such input.
                if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
                {
                    UpdateInterval = "300";
                }

                if (!TryAddTimeline())
                {
                    // This path covers both an empty selection, which leaves Error unchanged, and
                    // a caught exception, which TryAddTimeline has already stored in Error.
                    ConnectionStatusVisible = true;
                    return false;
                }

                return true;
            }));
        }

        /// <summary>
        /// When editing, a calendar keeps the colour it already had. New calendars get RGB 242,
        /// 187, 29, packed into an int by ColorHelper.
        /// </summary>
        private int GetColor(string calendarId)
        {
            if (State.EditedTimeline != null)
            {
                // SingleOrDefault throws if two stored entries share an id; TryAddTimeline catches
                // that and reports it through Error.
                var calendar = ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault(a => a.OutlookCalendarId == calendarId);

                if (calendar != null)
                {
                    return calendar.Color;
                }
            }

            return ColorHelper.RgbValuesToColor(242, 187, 29);
        }

        private bool TryAddTimeline()
        {
            try
            {
                // Fresh OutlookCalendar objects are built from the checked items and later replace
                // the timeline's whole calendar list.
                var selectedCalendars = OutlookCalendars.Where(a => a.IsChecked).Select(a => new OutlookCalendar
                {
                    Name = a.OutlookCalendarFolder.Name,
                    OutlookCalendarId = a.OutlookCalendarFolder.Id,
                    Color = GetColor(a.OutlookCalendarFolder.Id)
                }).ToList();

                if (selectedCalendars.Count() == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline timeline;

                if (State.EditedTimeline == null)
                {
                    // The source type is passed for both factory arguments and then assigned to
                    // SourceTypeName as well.
                    timeline = (OutlookCalendarTimeline)timelineFactory.Create(OutlookCalendarTimeline.TimelineSourceType, OutlookCalendarTimeline.TimelineSourceType);
                    timeline.SourceTypeName = OutlookCalendarTimeline.TimelineSourceType;
                }
                else
                {
                    // The edited timeline is changed in place, so the property assignments below
                    // take effect on it before the import runs, even if the import then throws.
                    timeline = (OutlookCalendarTimeline)State.EditedTimeline;
                }

                timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["TimelinePlugin_OutlookCalendar_PluginName"] : Title;
                timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 0 : int.Parse(UpdateInterval));
                timeline.SourceAddress = "";
                timeline.OutlookCalendars = selectedCalendars;
                timeline.UseCategories = UseCategories;

                // This imports events from today's midnight to tomorrow's midnight, using the
                // day-start shift from a settings snapshot. The two factories create Group and
                // Activity entities bound to this timeline, and any exception falls to the catch
                // and keeps the wizard on this page.
                OutlookCalendarImporter.GetEvents(
                    selectedCalendars,
                    UseCategories,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    Clock.Now().Date,
                    Clock.Now().AddDays(1).Date,
                    globalAppSettings.GetSnapshot().GetDayStartShift());

                // This is reached only after the import succeeds; a new timeline is added to the
                // wizard state and an edited one is updated.
                if (State.EditedTimeline == null)
                {
                    State.AddTimeline(timeline);
                }
                else
                {
                    State.UpdateTimeline(timeline);
                }
            }
            catch (Exception ex)
            {
                Error = ex;
                return false;
            }

            return true;
        }

        /// <summary>
        /// There is no following page, so CanMoveToNextPage acts as the finish check that saves the
        /// timeline.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage
        {
            get
            {
                return true;
            }
        }
    }
}
