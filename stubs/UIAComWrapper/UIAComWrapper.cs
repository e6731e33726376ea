// Plain stand-in for Windows UI Automation (UIAComWrapper), which is not served and has no desktop
// here: windows are element trees held in memory by window handle, opened by whoever runs the code.
namespace UIAComWrapper
{
    /// <summary>The stand-in's desktop: the open windows, each a title and an element tree.</summary>
    public static class Desktop
    {
        private static readonly Dictionary<nint, (string Title, AutomationElement Root)> Windows = new();

        public static void Open(nint handle, string title, AutomationElement root)
        {
            lock (Windows)
                Windows[handle] = (title, root);
        }

        public static void Close(nint handle)
        {
            lock (Windows)
                Windows.Remove(handle);
        }

        public static string TitleOf(nint handle)
        {
            lock (Windows)
                return Windows.TryGetValue(handle, out var window) ? window.Title : null;
        }

        internal static AutomationElement RootOf(nint handle)
        {
            lock (Windows)
                return Windows.TryGetValue(handle, out var window) ? window.Root : null;
        }
    }

    public class ControlType
    {
        public static readonly ControlType Window = new("Window");
        public static readonly ControlType Pane = new("Pane");
        public static readonly ControlType Group = new("Group");
        public static readonly ControlType ToolBar = new("ToolBar");
        public static readonly ControlType Edit = new("Edit");
        public static readonly ControlType Button = new("Button");

        private ControlType(string programmaticName) => ProgrammaticName = programmaticName;

        public string ProgrammaticName { get; }

        public static ControlType FromName(string name) =>
            new[] { Window, Pane, Group, ToolBar, Edit, Button }.Single(c => c.ProgrammaticName == name);
    }

    public class AutomationPattern
    {
    }

    public class AutomationElement
    {
        private readonly List<AutomationElement> _children = new();
        private readonly string _value;
        private AutomationElement _parent;

        /// <summary>An element; one with a value supports the value pattern.</summary>
        public AutomationElement(ControlType controlType, string name, string value = null, bool isEnabled = true,
            string description = "", string defaultAction = "", IEnumerable<AutomationElement> children = null)
        {
            Current = new AutomationElementInformation(name, isEnabled, controlType);
            _value = value;
            LegacyIAccessible = new LegacyIAccessiblePattern(description, defaultAction);
            foreach (var child in children ?? [])
            {
                child._parent = this;
                _children.Add(child);
            }
        }

        public AutomationElementInformation Current { get; }

        internal LegacyIAccessiblePattern LegacyIAccessible { get; }

        internal IReadOnlyList<AutomationElement> Children => _children;

        internal AutomationElement Parent => _parent;

        public static AutomationElement FromHandle(nint handle) => Desktop.RootOf(handle);

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = pattern == ValuePattern.Pattern
                ? (_value == null ? null : new ValuePattern(_value))
                : pattern == LegacyIAccessiblePattern.Pattern ? LegacyIAccessible : null;
            return patternObject != null;
        }
    }

    public readonly struct AutomationElementInformation(string name, bool isEnabled, ControlType controlType)
    {
        public string Name { get; } = name;
        public bool IsEnabled { get; } = isEnabled;
        public ControlType ControlType { get; } = controlType;
    }

    public class TreeWalker
    {
        public static readonly TreeWalker RawViewWalker = new();

        public AutomationElement GetFirstChild(AutomationElement element) => element.Children.FirstOrDefault();

        public AutomationElement GetNextSibling(AutomationElement element)
        {
            var siblings = element.Parent?.Children;
            if (siblings == null)
                return null;
            var index = siblings.ToList().IndexOf(element);
            return index + 1 < siblings.Count ? siblings[index + 1] : null;
        }
    }

    public class ValuePattern(string value)
    {
        public static readonly AutomationPattern Pattern = new();

        public ValuePatternInformation Current { get; } = new(value);

        public readonly struct ValuePatternInformation(string value)
        {
            public string Value { get; } = value;
        }
    }

    public class LegacyIAccessiblePattern(string description, string defaultAction)
    {
        public static readonly AutomationPattern Pattern = new();

        public LegacyIAccessiblePatternInformation Current { get; } = new(description, defaultAction);

        public readonly struct LegacyIAccessiblePatternInformation(string description, string defaultAction)
        {
            public string Description { get; } = description;
            public string DefaultAction { get; } = defaultAction;
        }
    }
}
