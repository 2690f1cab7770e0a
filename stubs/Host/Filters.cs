// Stand-in for the host program's filters, analysis report and security model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Talnelio.Common.EcmExporter.Interfaces;

namespace Talnelio.Common.EcmExporter
{
    public enum ConditionOperator
    {
        Equals, NotEqual, StartsWith, EndsWith, In, NotIn, InRange, GreaterEquals, LessEquals, DoesNotContain
    }

    public class FilterValue
    {
        public ConditionOperator Condition { get; set; }
        public Array ProcessesValues { get; set; }
    }

    public class PropertyValuePair
    {
        public Property Property { get; set; }
        public object Value { get; set; }
    }

    public static class FilterHelpers
    {
        public static string[] ObjectToStringArray(Array values)
        {
            return values.Cast<object>().Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// Tests each filter's condition on the item's value of its property: all must pass, or one with useOrCondition.
        /// </summary>
        public static bool FilterItem(Item item, bool useOrCondition, PropertyValuePair[] filters, IEcmXmlStoreExporter exporter)
        {
            Func<PropertyValuePair, bool> passes = pair => Passes(item.GetPropertyValue(pair.Property), (FilterValue)pair.Value);
            return useOrCondition ? filters.Any(passes) : filters.All(passes);
        }

        static bool Passes(object value, FilterValue filter)
        {
            object[] values = filter.ProcessesValues.Cast<object>().ToArray();
            ConditionOperator condition = filter.Condition;
            if (value == null)
                return condition == ConditionOperator.NotEqual || condition == ConditionOperator.NotIn || condition == ConditionOperator.DoesNotContain;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            string first = ObjectToStringArray(values).FirstOrDefault() ?? string.Empty;
            switch (condition)
            {
                case ConditionOperator.Equals: return Compare(value, values[0]) == 0;
                case ConditionOperator.NotEqual: return Compare(value, values[0]) != 0;
                case ConditionOperator.StartsWith: return text.StartsWith(first, StringComparison.OrdinalIgnoreCase);
                case ConditionOperator.EndsWith: return text.EndsWith(first, StringComparison.OrdinalIgnoreCase);
                case ConditionOperator.In: return values.Any(v => Compare(value, v) == 0);
                case ConditionOperator.NotIn: return !values.Any(v => Compare(value, v) == 0);
                case ConditionOperator.InRange: return Compare(value, values[0]) >= 0 && Compare(value, values[1]) <= 0;
                case ConditionOperator.GreaterEquals: return Compare(value, values[0]) >= 0;
                case ConditionOperator.LessEquals: return Compare(value, values[0]) <= 0;
                default: return text.IndexOf(first, StringComparison.OrdinalIgnoreCase) < 0;
            }
        }

        static int Compare(object value, object filterValue)
        {
            if (value is DateTime)
                return ((DateTime)value).CompareTo(Convert.ToDateTime(filterValue, CultureInfo.InvariantCulture));
            string a = Convert.ToString(value, CultureInfo.InvariantCulture), b = Convert.ToString(filterValue, CultureInfo.InvariantCulture);
            decimal x, y;
            if (decimal.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out x) && decimal.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out y))
                return x.CompareTo(y);
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class AnalysisReport
    {
        public long FolderCount { get; set; }
        public long ItemCountWithVersion { get; set; }
        public long ItemCountWithoutVersion { get; set; }
        public long SizeWithVersion { get; set; }
        public long SizeWithOutVersion { get; set; }
    }

    public class Permission
    {
        public Permission(string id, string name, string description, int value)
        {
            Id = id;
            Value = value;
        }

        public string Id { get; }
        public int Value { get; }
    }

    /// <summary>
    /// A role's mask is its permissions' values combined.
    /// </summary>
    public class Role
    {
        public Role(string id, string name, string description, Permission[] permissions)
        {
            Id = id;
            Mask = permissions.Aggregate(0, (mask, permission) => mask | permission.Value);
        }

        public string Id { get; }
        public int Mask { get; }
    }

    public class SecurityEntity
    {
        public SecurityEntity(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class User : SecurityEntity
    {
        public User(string id, string name, string fullName) : base(id)
        {
            FullName = fullName;
        }

        public string FullName { get; }
    }

    public class AccessControlEntry
    {
        public AccessControlEntry(int mask, SecurityEntity entity)
        {
            Mask = mask;
            Entity = entity;
        }

        public int Mask { get; }
        public SecurityEntity Entity { get; }
    }

    public class AccessControlList
    {
        public List<AccessControlEntry> Entries { get; } = new List<AccessControlEntry>();

        public void AddEntry(AccessControlEntry entry)
        {
            Entries.Add(entry);
        }
    }
}
