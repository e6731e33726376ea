using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Hosting;
using Xunit;

namespace Tests;

public class OutlookCalendarTests : IDisposable
{
    private readonly PluginHost _host = new(Directory.CreateTempSubdirectory("host").FullName);

    public OutlookCalendarTests() => _host.Load(typeof(OutlookCalendarPlugin).Assembly);

    public void Dispose() => _host.Dispose();

    [Fact]
    public void PluginRegistersItsTimelineTypeFactoriesFetcherWizardAndLoader()
    {
        const string type = OutlookCalendarPlugin.TimelineTypeName;
        Assert.Empty(_host.Failures);
        Assert.Equal(type, _host.Registry.TimelineTypes[type].TypeName);
        Assert.IsType<OutlookCalendarTimeline>(_host.Registry.Create(type, ""));
        Assert.IsType<SingleGroupActivity>(_host.Registry.EntityFactories[type]());
        Assert.Equal(OutlookCalendarPlugin.SourceTypeName, _host.Registry.SourceTypes[OutlookCalendarPlugin.SourceTypeName].Name);
        Assert.IsType<OutlookCalendarActivityFetcher>(_host.Registry.ActivityFetchers[type]);
        Assert.IsType<OutlookCalendarDayViewLoader>(_host.Registry.DayViewLoaders[type]);
        Assert.IsType<AddOutlookCalendarSourceTimelineViewModel>(_host.Registry.AddTimelineViewModelFactories[type]());
    }

    [Fact]
    public void DayViewReportsThatOutlookCantBeReachedForTheTimeline()
    {
        var timeline = _host.Registry.Create(OutlookCalendarPlugin.TimelineTypeName, "");

        Assert.NotNull(Record.Exception(() => _host.LoadDayView(timeline, DateTime.Today, DateTime.Today.AddDays(1))));
    }

    [Fact]
    public void OutlookColorsMapInsideTheirRangeOnly()
    {
        Assert.Equal(ColorHelper.RgbValuesToColor(255, 139, 139), OutlookGroups.MapOutlookColorToColor(0));
        Assert.Equal(ColorHelper.RgbValuesToColor(240, 240, 240), OutlookGroups.MapOutlookColorToColor(25));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(-1));
    }

    [Fact]
    public void GroupIsTheFirstKnownCategoryElseTheDefaultGroup()
    {
        var groups = new OutlookGroups();
        Assert.Throws<Exception>(() => groups.GetGroup("Work"));

        var work = new Group { DisplayName = "Work" };
        var calendar = new Group { DisplayName = "Calendar" };
        groups.Add(work);
        groups.SetDefaultGroup(new Group());
        groups.SetDefaultGroup(calendar);

        Assert.Same(work, groups.GetGroup("Work; Private"));
        Assert.Same(calendar, groups.GetGroup("Private; Work"));
        Assert.Same(calendar, groups.GetGroup(""));
        Assert.Equal(2, groups.Count);
    }
}
