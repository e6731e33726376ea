/*
 * Reads appointments from Outlook through late-bound COM calls, turns them into activities, and
 * lists the calendar folders a user can choose from. GetEvents attaches to Outlook and builds one
 * group per Outlook category. For each requested calendar it then finds the items that overlap the
 * from–to window, filters and clips them, and gives each activity a category, calendar or subject
 * group. GetAllCalendarFolders walks the folder tree recursively through GetCalendarFolders. Every
 * COM member is reached by name through InvokeComMember, and each object obtained is released with
 * Marshal.ReleaseComObject, the application object in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns one activity per accepted appointment across all given calendars, clipped to the
        /// from–to window. The factory delegates supply the new Group and Activity instances. When
        /// useCategories is false, groups come from subjects instead of Outlook categories.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            object oApplication = null;

            try
            {
                // An already running Outlook is preferred. A FileNotFoundException carrying the
                // resource-lookup message is logged and the attach is tried once more, while any
                // other FileNotFoundException propagates. A COMException from either attempt falls
                // back to starting a new instance.
                try
                {
                    try
                    {
                        oApplication = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException ex)
                    {
                        if (!ex.Message.Contains("Cannot locate resource 'Outlook.Application'"))
                            throw;

                        ApplicationLog.WriteError(ex);
                        oApplication = MarshalEx.GetActiveObject("Outlook.Application");
                    }

                }
                catch (COMException e)
                {
                    ApplicationLog.WriteError(e);
                    oApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }

                var oSession = oApplication.InvokeComMember(ResourceStrings.GetString(19301), BindingFlags.GetProperty);

                var results = new List<Activity>();

                var outlookGroups = new OutlookGroups();
                var oNamespace = oApplication.InvokeComMember("GetNamespace", BindingFlags.InvokeMethod, "MAPI");
                // Category groups are built once and shared by all calendars. A COMException while
                // reading categories is swallowed, which leaves only the default groups, so every
                // activity then lands in its calendar group. An unmapped color code throws
                // ArgumentOutOfRangeException, which this catch does not handle.
                try
                {
                    var categoryList = (IEnumerable)oNamespace.InvokeComMember("Categories", BindingFlags.GetProperty);
                    foreach (var category in categoryList)
                    {
                        var group = getNewGroup();

                        group.DisplayName = category.InvokeComMember("Name", BindingFlags.GetProperty).ToString();
                        group.Color = OutlookGroups.MapOutlookColorToColor((int)category.InvokeComMember("Color", BindingFlags.GetProperty));
                        group.SourceId = group.DisplayName;
                        group.DisplayKey = group.DisplayName;
                        outlookGroups.Add(group);
                    }
                    Marshal.ReleaseComObject(categoryList);
                }
                catch (COMException)
                {
                }

                // An item matches when it starts before the window end and ends after the window
                // start, so an appointment 09:00–10:30 matches the window 10:00–12:00.
                var criteria = "[Start] < '" + to.ToString("G") + "' AND [End] > '" + from.ToString("G") + "'";

                foreach (var outlookCalendar in outlookCalendars)
                {
                    // A null calendar id selects the namespace's default folder for the given
                    // folder constant. Otherwise the folder is looked up by its stored id through
                    // the session object.
                    var calendar = outlookCalendar.OutlookCalendarId == null
                        ? oNamespace.InvokeComMember("GetDefaultFolder", BindingFlags.InvokeMethod, 9)
                        : oSession.InvokeComMember("GetFolderFromID", BindingFlags.InvokeMethod, outlookCalendar.OutlookCalendarId);
                    var items = calendar.InvokeComMember("Items", BindingFlags.InvokeMethod);

                    // Each calendar gets its own group, which SetDefaultGroup swaps into the
                    // shared list in place of the previous calendar's group. Items without a known
                    // category therefore fall back to the calendar they came from.
                    var calendarGroup = getNewGroup();

                    calendarGroup.DisplayName = outlookCalendar.Name;
                    calendarGroup.DisplayKey = calendarGroup.DisplayName;
                    calendarGroup.Color = outlookCalendar.Color;
                    calendarGroup.SourceId = outlookCalendar.OutlookCalendarId;
                    outlookGroups.SetDefaultGroup(calendarGroup);

                    items.InvokeComMember(ResourceStrings.GetString(18518), BindingFlags.InvokeMethod, ResourceStrings.GetString(18515), false);
                    // IncludeRecurrences makes recurring series come back as individual
                    // occurrences before Find runs.
                    items.InvokeComMember("IncludeRecurrences", BindingFlags.SetProperty, true);
                    var foundItems = items.InvokeComMember("Find", BindingFlags.InvokeMethod, criteria);
                    var appointment = foundItems.InvokeComMember(ResourceStrings.GetString(18539), BindingFlags.InvokeMethod);
                    // Subject groups are keyed by lower-cased subject and rebuilt for every
                    // calendar. Equal subjects within one calendar share a group, but two
                    // calendars yield separate group objects.
                    var actualOutlookGroups = new Dictionary<string, Group>();

                    // Find and FindNext return null once the matches run out, which ends the loop.
                    while (appointment != null)
                    {
                        var startTime = (DateTime)appointment.InvokeComMember("Start", BindingFlags.GetProperty);
                        var endTime = (DateTime)appointment.InvokeComMember("End", BindingFlags.GetProperty);
                        var isAllDayEvent = (bool)appointment.InvokeComMember(ResourceStrings.GetString(18586), BindingFlags.GetProperty);

                        // Timed items are kept when they start no later than to, end no earlier
                        // than from and have positive length. All-day items are kept when their
                        // unshifted start is not after the day-shifted start of from. For example,
                        // a timed item 11:00–11:00 is dropped because its start equals its end.
                        if (!(isAllDayEvent || startTime > to || endTime < from || startTime >= endTime)
                            || isAllDayEvent && !(DateTimeHelper.FromUnshiftedDateTime(startTime) > from.AsStartDate(dayStartShift)))
                        {
                            var subject = appointment.InvokeComMember("Subject", BindingFlags.GetProperty).ToString();
                            var firstTooltipLine = appointment.InvokeComMember(ResourceStrings.GetString(18598), BindingFlags.GetProperty).ToString();
                            var location = appointment.InvokeComMember("Location", BindingFlags.GetProperty).ToString();
                            var itemId = appointment.InvokeComMember(ResourceStrings.GetString(18638), BindingFlags.GetProperty).ToString();
                            var secondTooltipLine = appointment.InvokeComMember(ResourceStrings.GetString(18609), BindingFlags.GetProperty).ToString();

                            var activity = getNewActivity();
                            activity.SourceId = itemId;

                            // The location is appended in parentheses only when present, e.g.
                            // Review (Room 2).
                            activity.DisplayName = subject + (!string.IsNullOrEmpty(location) ? " (" + location + ")" : "");
                            var categories = appointment.InvokeComMember("Categories", BindingFlags.GetProperty).ToString();

                            if (useCategories)
                            {
                                activity.Group = outlookGroups.GetGroup(categories);
                            }
                            else
                            {
                                // The first spelling seen wins: Standup followed by standup both
                                // map to the group named Standup.
                                if (!actualOutlookGroups.ContainsKey(subject.ToLower()))
                                {
                                    var group = getNewGroup();
                                    group.DisplayName = subject;
                                    group.DisplayKey = group.DisplayName;
                                    group.Color = RandomColorGenerator.GetRandomColor(subject);
                                    group.SourceId = subject;
                                    actualOutlookGroups.Add(subject.ToLower(), group);
                                }
                                activity.Group = actualOutlookGroups[subject.ToLower()];
                            }

                            // Both lines empty gives an empty string, and only the first gives
                            // "Subject: " plus that line. Both give that text plus a newline and
                            // the second line, and only the second gives the second line alone.
                            var tooltipDescription = string.IsNullOrEmpty(firstTooltipLine) && string.IsNullOrEmpty(secondTooltipLine)
                                ? string.Empty
                                : !string.IsNullOrEmpty(firstTooltipLine)
                                    ? (string.IsNullOrEmpty(secondTooltipLine)
                                        ? string.Concat("Subject: ", firstTooltipLine)
                                        : string.Concat("Subject: ", firstTooltipLine, Environment.NewLine, secondTooltipLine))
                                    : secondTooltipLine;
                            activity.TooltipDescription = tooltipDescription;

                            // Details are built from the raw tooltip text before the property is
                            // replaced with the formatted tooltip on the next line.
                            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(tooltipDescription);
                            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(tooltipDescription);

                            // All-day items span the whole requested window and are marked
                            // inactive instead of keeping their own times.
                            if (isAllDayEvent)
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Timed items are clipped to the window: 09:00–10:30 against
                                // 10:00–12:00 becomes 10:00–10:30.
                                activity.StartTime = from > startTime ? from : startTime;
                                activity.EndTime = to < endTime ? to : endTime;
                            }

                            results.Add(activity);
                        }
                        // Each appointment is released before FindNext moves on, so references do
                        // not pile up across long result sets.
                        Marshal.ReleaseComObject(appointment);
                        appointment = foundItems.InvokeComMember("FindNext", BindingFlags.InvokeMethod);
                    }
                    Marshal.ReleaseComObject(items);
                    Marshal.ReleaseComObject(calendar);
                }

                Marshal.ReleaseComObject(oNamespace);

                Marshal.ReleaseComObject(oSession);
                return results.ToArray();
            }
            finally
            {
                // This runs even when a call above throws.
                if (oApplication != null)
                    Marshal.ReleaseComObject(oApplication);
            }
        }

        /// <summary>
        /// Always starts a new Outlook instance instead of attaching. It then collects calendar
        /// folders, starting from the top-level folders at level 1.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            object oApplication = null;

            try
            {
                oApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                var oNamespace = oApplication.InvokeComMember(ResourceStrings.GetString(20098), BindingFlags.GetProperty);
                var folders = oNamespace.InvokeComMember("Folders", BindingFlags.GetProperty);

                var results = new List<OutlookCalendarFolder>();

                GetCalendarFolders(results, "", folders, 1);

                Marshal.ReleaseComObject(oNamespace);
                Marshal.ReleaseComObject(folders);

                return results;
            }
            finally
            {
                if (oApplication != null)
                    Marshal.ReleaseComObject(oApplication);
            }
        }

        /// <summary>
        /// Depth-first walk over one folder collection. Folders whose default item type is 1 are
        /// recorded with their entry id and a backslash-joined path such as Mailbox\Calendar.
        /// Children are visited for every folder at levels 1 and 2, but deeper only under such
        /// folders, so levels 1–3 are always inspected.
        /// </summary>
        private static void GetCalendarFolders(List<OutlookCalendarFolder> list, string parentName, object folders, int level)
        {
            var folder = folders.InvokeComMember("GetFirst", BindingFlags.InvokeMethod);

            while (folder != null)
            {
                try
                {
                    var type = (int)folder.InvokeComMember("DefaultItemType", BindingFlags.GetProperty);
                    var name = folder.InvokeComMember("Name", BindingFlags.GetProperty);
                    if (type == 1)
                    {
                        var entryId = folder.InvokeComMember("EntryID", BindingFlags.GetProperty);

                        list.Add(new OutlookCalendarFolder
                                 {
                                     Name = string.IsNullOrEmpty(parentName) ? name.ToString() : parentName + @"\" + name,
                                     Id = entryId.ToString()
                                 });
                    }
                    var subFolders = folder.InvokeComMember("Folders", BindingFlags.GetProperty);
                    if (type == 1 || level <= 2)
                    {
                        GetCalendarFolders(list, string.IsNullOrEmpty(parentName) ? name.ToString() : parentName + @"\" + name, subFolders, level + 1);
                    }
                    Marshal.ReleaseComObject(subFolders);
                }
                catch(Exception e)
                {
                    ApplicationLog.WriteError(e);
                }
                finally
                {
                    Marshal.ReleaseComObject(folder);
                    folder = folders.InvokeComMember("GetNext", BindingFlags.InvokeMethod);
                }
            }
        }

        /// <summary>
        /// The member is resolved by name on the object's runtime type at call time, so a wrong
        /// name only surfaces as an exception when invoked.
        /// </summary>
        private static object InvokeComMember(this object target, string memberName, BindingFlags flags, params object[] args)
        {
            return target.GetType().InvokeMember(memberName, flags, null, target, args);
        }
    }

}
