// Stands in for the WMI query classes of System.Management (ObjectQuery, SelectQuery, EventQuery,
// WqlEventQuery) and holds the small WQL reader the searcher and the event watcher share:
// "SELECT <properties> FROM <class> [WITHIN <seconds>] [WHERE <term> AND <term> ...]", where a term
// is "<property> =|<>|!=|LIKE|ISA <'text'|"text"|number>".
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery()
        {
        }

        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public virtual string QueryString { get; set; }
    }

    /// <summary>
    /// Built either from a whole query or from a class name, then narrowed with Condition.
    /// </summary>
    public class SelectQuery : ObjectQuery
    {
        private string select_list = "*";

        public SelectQuery(string queryOrClassName)
        {
            if (Wql.Is_query(queryOrClassName))
            {
                Wql wql = Wql.Parse(queryOrClassName);
                select_list = wql.Select_list;
                ClassName = wql.Class_name;
                Condition = wql.Condition;
            }
            else
                ClassName = queryOrClassName;
        }

        public string ClassName { get; set; }

        public string Condition { get; set; }

        public override string QueryString
        {
            get
            {
                return "select " + select_list + " from " + ClassName + (string.IsNullOrEmpty(Condition) ? "" : " where " + Condition);
            }
            set
            {
                Wql wql = Wql.Parse(value);
                select_list = wql.Select_list;
                ClassName = wql.Class_name;
                Condition = wql.Condition;
            }
        }
    }

    public class EventQuery : ObjectQuery
    {
        public EventQuery()
        {
        }

        public EventQuery(string query) : base(query)
        {
        }
    }

    /// <summary>
    /// A whole event query, or an event class name that is read as "select * from" that class.
    /// </summary>
    public class WqlEventQuery : EventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
            : base(Wql.Is_query(queryOrEventClassName) ? queryOrEventClassName : "select * from " + queryOrEventClassName)
        {
        }
    }

    /// <summary>
    /// A parsed WQL query and its WHERE terms, matched against the stand-in objects.
    /// </summary>
    internal sealed class Wql
    {
        private static readonly Regex query_regex = new Regex(
            @"^\s*select\s+(?<select>.+?)\s+from\s+(?<class>\w+)(?:\s+within\s+(?<within>[0-9.]+))?(?:\s+where\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex term_regex = new Regex(
            @"^\s*(?<property>\w+)\s*(?<op>=|<>|!=|\blike\b|\bisa\b)\s*(?:'(?<text>[^']*)'|""(?<text>[^""]*)""|(?<text>[-0-9.]+))\s*$",
            RegexOptions.IgnoreCase);

        private List<Term> terms;

        public string Select_list { get; private set; }

        public string Class_name { get; private set; }

        public string Condition { get; private set; }

        /// <summary>
        /// Polling interval asked for by WITHIN; null when the query has none.
        /// </summary>
        public double? Within_seconds { get; private set; }

        public static bool Is_query(string text)
        {
            return text != null && text.TrimStart().StartsWith("select ", StringComparison.OrdinalIgnoreCase);
        }

        public static Wql Parse(string text)
        {
            Match match = query_regex.Match(text ?? "");
            if (!match.Success)
                throw new ManagementException("Invalid query: " + text);

            Wql wql = new Wql
            {
                Select_list = match.Groups["select"].Value.Trim(),
                Class_name = match.Groups["class"].Value,
                Condition = match.Groups["where"].Success ? match.Groups["where"].Value.Trim() : null,
                terms = new List<Term>()
            };
            if (match.Groups["within"].Success)
                wql.Within_seconds = double.Parse(match.Groups["within"].Value, CultureInfo.InvariantCulture);

            if (wql.Condition != null)
            {
                // Only AND joins terms in this stub. A WHERE clause using OR, NOT, parentheses, <,
                // >, <=, >= or IS NULL fails the term match below and throws ManagementException,
                // although WMI accepts all of these in WQL.
                foreach (string part in Regex.Split(wql.Condition, @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    Match term = term_regex.Match(part);
                    if (!term.Success)
                        throw new ManagementException("Invalid query: " + text);
                    wql.terms.Add(new Term(term.Groups["property"].Value, term.Groups["op"].Value.ToLowerInvariant(), term.Groups["text"].Value));
                }
            }
            return wql;
        }

        /// <summary>
        /// True when the object is of the queried class and meets every WHERE term.
        /// </summary>
        public bool Matches(ManagementBaseObject obj)
        {
            if (!string.Equals(obj.Class_name, Class_name, StringComparison.OrdinalIgnoreCase))
                return false;
            return terms.All(t => t.Matches(obj));
        }

        /// <summary>
        /// A copy holding only the selected properties ("*" keeps them all).
        /// </summary>
        public ManagementObject Project(ManagementObject obj)
        {
            if (Select_list == "*")
                return obj;

            ManagementObject projected = new ManagementObject(obj.Class_name);
            foreach (string name in Select_list.Split(',').Select(x => x.Trim()))
            {
                PropertyData property = obj.Properties.Find(name);
                if (property == null)
                    throw new ManagementException("Invalid query: no property " + name + " in " + obj.Class_name);
                projected.Add(property.Name, property.Value, property.Type);
            }
            return projected;
        }

        private sealed class Term
        {
            private readonly string property;
            private readonly string op;
            private readonly string text;

            public Term(string property, string op, string text)
            {
                this.property = property;
                this.op = op;
                this.text = text;
            }

            public bool Matches(ManagementBaseObject obj)
            {
                PropertyData data = obj.Properties.Find(property);
                if (data == null)
                    throw new ManagementException("Invalid query: no property " + property + " in " + obj.Class_name);
                object value = data.Value;

                switch (op)
                {
                    case "isa":
                        // ISA here matches only when the embedded object's class name equals the
                        // text. WMI's ISA also matches objects of any class derived from it.
                        return value is ManagementBaseObject target && string.Equals(target.Class_name, text, StringComparison.OrdinalIgnoreCase);
                    case "like":
                        return value != null && Like_regex(text).IsMatch(Text_of(value));
                    case "=":
                        // Both sides are compared as invariant-culture text, so a numeric property
                        // holding 5 does not equal 5.0 in this stub, whereas WMI compares numeric
                        // properties by value.
                        return value != null && string.Equals(Text_of(value), text, StringComparison.OrdinalIgnoreCase);
                    default:
                        return value != null && !string.Equals(Text_of(value), text, StringComparison.OrdinalIgnoreCase);
                }
            }

            private static string Text_of(object value)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// WQL LIKE: % any run, _ one character, [..] a character set; case-insensitive.
            /// </summary>
            private static Regex Like_regex(string pattern)
            {
                StringBuilder regex = new StringBuilder("^");
                for (int i = 0; i < pattern.Length; i++)
                {
                    char c = pattern[i];
                    if (c == '%')
                        regex.Append(".*");
                    else if (c == '_')
                        regex.Append('.');
                    else if (c == '[' && pattern.IndexOf(']', i) > i)
                    {
                        int end = pattern.IndexOf(']', i);
                        string set = pattern.Substring(i + 1, end - i - 1);
                        regex.Append('[').Append(set.StartsWith("^") ? "^" + Regex.Escape(set.Substring(1)) : Regex.Escape(set)).Append(']');
                        i = end;
                    }
                    else
                        regex.Append(Regex.Escape(c.ToString()));
                }
                return new Regex(regex.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
        }
    }
}
