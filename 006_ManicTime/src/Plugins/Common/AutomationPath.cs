using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common
{
    /// <summary>
    /// Reads a document from a window through UI Automation.
    /// </summary>
    public interface IAutomationDocumentRetreiver
    {
        DocumentInfo? GetDocumentFromProcess(nint windowHandle);
    }

    /// <summary>
    /// One level of an automation path: the element's control type and an optional condition on it.
    /// </summary>
    public class AutomationNodeRule
    {
        public AutomationNodeRule(ControlType controlType, Func<AutomationElement, bool>? condition = null)
        {
            ControlType = controlType;
            Condition = condition;
        }

        public ControlType ControlType { get; }

        public Func<AutomationElement, bool>? Condition { get; }

        public bool IsMatch(AutomationElement element)
        {
            if (element.Current.ControlType != ControlType)
                return false;

            try
            {
                return Condition == null || Condition(element);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A path from a window down its element tree, one rule a level; the first element reached
    /// along matching children is the path's end.
    /// </summary>
    public class AutomationPath
    {
        private readonly AutomationNodeRule[] _rules;
        private readonly ILogger _logger;

        public AutomationPath(AutomationNodeRule[] rules, ILogger logger)
        {
            _rules = rules;
            _logger = logger;
        }

        public bool TestPath(nint windowHandle) => FindElement(windowHandle) != null;

        /// <summary>The value of the path's last element, or null.</summary>
        public string? GetTextValue(nint windowHandle)
        {
            var element = FindElement(windowHandle);
            return element == null ? null : AutomationHelpers.TryExtractPattern<ValuePattern>(element, ValuePattern.Pattern)?.Current.Value;
        }

        /// <summary>The name of the path's last element, or null.</summary>
        public string? GetNameValue(nint windowHandle) => FindElement(windowHandle)?.Current.Name;

        private AutomationElement? FindElement(nint windowHandle)
        {
            var window = AutomationElement.FromHandle(windowHandle);
            if (window == null)
            {
                _logger.LogDebug("No automation element for window {WindowHandle}", windowHandle);
                return null;
            }

            return Find(window, 0);
        }

        private AutomationElement? Find(AutomationElement parent, int level)
        {
            if (level == _rules.Length)
                return parent;

            for (var child = TreeWalker.RawViewWalker.GetFirstChild(parent); child != null; child = TreeWalker.RawViewWalker.GetNextSibling(child))
            {
                if (!_rules[level].IsMatch(child))
                    continue;

                var found = Find(child, level + 1);
                if (found != null)
                    return found;
            }

            _logger.LogDebug("No element at level {Level} of the path under '{Name}'", level, parent.Current.Name);
            return null;
        }
    }

    public static class AutomationHelpers
    {
        /// <summary>The element's pattern, or null when it doesn't support it.</summary>
        public static T? TryExtractPattern<T>(AutomationElement element, AutomationPattern pattern) where T : class =>
            element.TryGetCurrentPattern(pattern, out var patternObject) ? patternObject as T : null;
    }
}
