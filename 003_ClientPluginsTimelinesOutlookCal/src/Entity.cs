/*
 * Holds the settings of one calendar timeline: a list of calendar entries (name, colour, id) and a
 * category flag. Both live in the base timeline's Properties dictionary rather than in fields.
 * When nothing is stored, each getter writes its default back, so later reads return that same
 * stored value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendar
    {
        public string Name { get; set; }

        public int Color { get; set; }

        public string OutlookCalendarId { get; set; }
    }

    public class OutlookCalendarTimeline : Finkit.ManicTime.Plugins.Timelines.Timeline
    {
        public const string TimelineSourceType = OutlookCalendarPlugin.TimelineTypeName;

        public List<OutlookCalendar> OutlookCalendars
        {
            // With no stored list, an empty one is assigned through the setter, so items added to
            // the returned list persist in Properties.
            get => GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars") ?? (OutlookCalendars = []);
            set => Properties["OutlookCalendars"] = value!;
        }

        public bool UseCategories
        {
            // Reading as bool? keeps a stored false apart from a missing value, which defaults to
            // true and is saved.
            get => GetPropertyValueOrDefault<bool?>("UseCategories") ?? (UseCategories = true);
            set => Properties["UseCategories"] = value;
        }

        public OutlookCalendarTimeline(Finkit.ManicTime.Plugins.Timelines.TimelineType timelineType, string typeName, string genericTypeName, Func<Finkit.ManicTime.Plugins.Timelines.Timeline, string> getDefaultDisplayName) 
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
