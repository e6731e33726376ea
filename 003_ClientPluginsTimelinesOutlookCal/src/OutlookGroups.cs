/*
 * Holds the groups an imported appointment can be assigned to, one per Outlook category plus a
 * single default group, and resolves an appointment's category string to one of them. The importer
 * fills the list with category groups, then calls SetDefaultGroup once per calendar, so GetGroup
 * must only run after a default is set. MapOutlookColorToColor turns Outlook category color codes
 * into color values for those groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    // This class defines map between Outlook calendar categories and settings.
    public class OutlookGroups : List<Group>
    {
        /// <summary>
        /// The default is kept both in this field and inside the list, so GetGroup can return it
        /// when no category name matches.
        /// </summary>
        private Group _defaultGroup;
        public Group DefaultGroup { get { return _defaultGroup; } }

        /// <summary>
        /// Removes the previous default before adding the new one, so repeated calls leave only one
        /// default group from this method in the list.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (Contains(_defaultGroup))
            {
                Remove(_defaultGroup);
            }

            _defaultGroup = defaultGroup;
            Add(_defaultGroup);
        }

        #region Convert Outlook color to real color
        /// <summary>
        /// Codes 0 through 25 map to fixed RGB values through ColorHelper. Any other code throws
        /// ArgumentOutOfRangeException, so callers get an exception instead of a fallback color.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            unchecked
            {
                switch (outlookColor)
                {
                    case 0:
                        return ColorHelper.RgbValuesToColor(255, 139, 139);
                    case 1:
                        return ColorHelper.RgbValuesToColor(255, 212, 167);
                    case 2:
                        return ColorHelper.RgbValuesToColor(255, 205, 150);
                    case 3:
                        return ColorHelper.RgbValuesToColor(255, 255, 193);
                    case 4:
                        return ColorHelper.RgbValuesToColor(208, 255, 229);
                    case 5:
                        return ColorHelper.RgbValuesToColor(167, 243, 243);
                    case 6:
                        return ColorHelper.RgbValuesToColor(240, 244, 197);
                    case 7:
                        return ColorHelper.RgbValuesToColor(208, 244, 255);
                    case 8:
                        return ColorHelper.RgbValuesToColor(227, 209, 255);
                    case 9:
                        return ColorHelper.RgbValuesToColor(255, 173, 173);
                    case 10:
                        return ColorHelper.RgbValuesToColor(219, 235, 255);
                    case 11:
                        return ColorHelper.RgbValuesToColor(219, 255, 206);
                    case 12:
                        return ColorHelper.RgbValuesToColor(240, 240, 240);
                    case 13:
                        return ColorHelper.RgbValuesToColor(213, 213, 213);
                    case 14:
                        return ColorHelper.RgbValuesToColor(171, 171, 171);
                    case 15:
                        return ColorHelper.RgbValuesToColor(255, 255, 214);
                    case 16:
                        return ColorHelper.RgbValuesToColor(255, 239, 213);
                    case 17:
                        return ColorHelper.RgbValuesToColor(240, 255, 255);
                    case 18:
                        return ColorHelper.RgbValuesToColor(255, 255, 255);
                    case 19:
                        return ColorHelper.RgbValuesToColor(255, 255, 225);
                    case 20:
                        return ColorHelper.RgbValuesToColor(208, 255, 207);
                    case 21:
                        return ColorHelper.RgbValuesToColor(248, 253, 255);
                    case 22:
                        return ColorHelper.RgbValuesToColor(238, 243, 255);
                    case 23:
                        return ColorHelper.RgbValuesToColor(238, 214, 255);
                    case 24:
                        return ColorHelper.RgbValuesToColor(255, 208, 255);
                    case 25:
                        return ColorHelper.RgbValuesToColor(240, 240, 240);
                    default:
                        throw new ArgumentOutOfRangeException("outlookColor");
                }
            }
        }
        #endregion

        /// <summary>
        /// Only the first entry of a semicolon-separated list counts: "Red; Blue" resolves to the
        /// group named Red. Names are compared case-sensitively with DisplayName, and the first
        /// match in list order wins, so category groups added earlier take precedence over a
        /// default group of the same name. Empty input or an unknown name yields the default group.
        /// </summary>
        public Group GetGroup(string categories)
        {
            // Throws when SetDefaultGroup has not yet been called, since there would be no
            // fallback to return.
            if (DefaultGroup == null)
            {
                throw new Exception("No default group set.");
            }

            if (string.IsNullOrEmpty(categories))
            {
                return DefaultGroup;
            }

            var first = categories.Split(';').First().Trim();
            var group = this.FirstOrDefault(a => a.DisplayName == first);
            if (group == null)
            {
                group = DefaultGroup;
            }

            return group;
        }
    }
}
