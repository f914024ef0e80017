// A small stand-in for outside code that cannot be had here: Windows WMI (System.Management). It is
// written from the callers in the gadget component (WMIPersister, Win32_DeviceChangeWatcher) and
// has only the members they use. It is not the vendor code.
//
// The devices come from a text file, one device caption per line, for example
// "Nokia N-Series GPS Data Interface (COM5)". The file is named by the environment variable
// WMI_DEVICES_FILE (default "wmi-devices.txt" in the current directory); a missing file means no
// devices. Each line is a device whose Caption, Description and Name are the line.
//
// ManagementObjectSearcher answers "SELECT * | p1, p2 FROM class [WHERE condition]" over those
// devices, whatever the class. The condition may use AND, OR, NOT, parentheses and
// property = <> != < > <= >= LIKE with a string or number literal; LIKE knows % and _.
//
// ManagementEventWatcher answers "SELECT ... FROM Win32_DeviceChangeEvent [WITHIN n] [WHERE ...]".
// From its first WaitForNextEvent until Stop it reads the file every 200 ms: when lines have
// disappeared it reports one event with EventType 3 (removal), when lines have appeared one with
// EventType 2 (arrival), removal first. TIME_CREATED is the UTC time the change was seen, in
// 100-nanosecond units since 1601 (a FILETIME). WaitForNextEvent throws ManagementException
// when Options.Timeout passes without an event.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    /// <summary>
    /// This stub's exception carries only a message, unlike the real ManagementException, which
    /// also exposes an ErrorCode (a ManagementStatus such as Timedout or CallCanceled).
    /// </summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class EnumerationOptions
    {
        public EnumerationOptions()
        {
            Timeout = TimeSpan.MaxValue;
        }

        /// <summary>How long Get waits for the device list while it cannot be read.</summary>
        public TimeSpan Timeout { get; set; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string queryString;
        private readonly EnumerationOptions options = new EnumerationOptions();

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public EnumerationOptions Options
        {
            get { return options; }
        }

        public ManagementObjectCollection Get()
        {
            // Any class name is accepted, and every class returns the same device rows. This
            // differs from WMI, which throws ManagementException for a class it does not know.
            WqlQuery query = WqlQuery.Parse(queryString);
            query.CheckProperties(DeviceList.Properties);

            DateTime deadline = Deadline.After(options.Timeout);
            List<string> captions;
            while ((captions = DeviceList.TryRead()) == null)
            {
                if (DateTime.UtcNow >= deadline)
                {
                    throw new ManagementException("Timed out");
                }
                Thread.Sleep(50);
            }

            var found = new List<ManagementObject>();
            foreach (string caption in captions)
            {
                IDictionary<string, object> values = DeviceList.Describe(caption);
                if (query.Matches(values))
                {
                    found.Add(new ManagementObject(query.Select(values)));
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// This collection is only IEnumerable with a Count. The real ManagementObjectCollection is
    /// also an ICollection and IDisposable, with CopyTo and Dispose.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        private readonly PropertyDataCollection properties;

        internal ManagementBaseObject(IDictionary<string, object> values)
        {
            properties = new PropertyDataCollection(values);
        }

        public PropertyDataCollection Properties
        {
            get { return properties; }
        }

        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName].Value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(IDictionary<string, object> values) : base(values)
        {
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> items =
            new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal PropertyDataCollection(IDictionary<string, object> values)
        {
            foreach (KeyValuePair<string, object> pair in values)
            {
                items[pair.Key] = new PropertyData(pair.Value);
            }
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData data;
                if (!items.TryGetValue(propertyName, out data))
                {
                    throw new ManagementException("Not found: " + propertyName);
                }
                return data;
            }
        }
    }

    public class PropertyData
    {
        private readonly object value;

        internal PropertyData(object value)
        {
            this.value = value;
        }

        public object Value
        {
            get { return value; }
        }
    }

    public class EventQuery
    {
        public EventQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; private set; }
    }

    public class EventWatcherOptions
    {
        /// <summary>The context and block size are ignored; events come one per call.</summary>
        public EventWatcherOptions(object context, TimeSpan timeout, int blockSize)
        {
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; set; }
    }

    public class ManagementEventWatcher
    {
        private const string EventClass = "Win32_DeviceChangeEvent";
        private const ushort DeviceArrival = 2;
        private const ushort DeviceRemoval = 3;
        private const int PollMilliseconds = 200;
        private static readonly string[] EventProperties = { "EventType", "TIME_CREATED" };

        private readonly object sync = new object();
        private readonly EventQuery query;
        private readonly Queue<ManagementBaseObject> arrived = new Queue<ManagementBaseObject>();
        private EventWatcherOptions options = new EventWatcherOptions(null, TimeSpan.MaxValue, 1);
        private WqlQuery parsed;
        private Timer poller;
        private HashSet<string> lastDevices;
        private int subscription;

        public ManagementEventWatcher(EventQuery query)
        {
            this.query = query;
        }

        public EventWatcherOptions Options
        {
            get { return options; }
            set { options = value ?? new EventWatcherOptions(null, TimeSpan.MaxValue, 1); }
        }

        public ManagementBaseObject WaitForNextEvent()
        {
            lock (sync)
            {
                if (poller == null)
                {
                    Subscribe();
                }
                int current = subscription;
                DateTime deadline = Deadline.After(options.Timeout);
                while (arrived.Count == 0)
                {
                    if (subscription != current)
                    {
                        throw new ManagementException("Call cancelled");
                    }
                    TimeSpan left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new ManagementException("Timed out");
                    }
                    Monitor.Wait(sync, left > Deadline.LongestWait ? Deadline.LongestWait : left);
                }
                return arrived.Dequeue();
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                if (poller != null)
                {
                    poller.Dispose();
                    poller = null;
                }
                arrived.Clear();
                lastDevices = null;
                subscription++;
                Monitor.PulseAll(sync);
            }
        }

        private void Subscribe()
        {
            WqlQuery candidate = WqlQuery.Parse(query == null ? null : query.QueryString);
            if (!string.Equals(candidate.ClassName, EventClass, StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException("Invalid class: " + candidate.ClassName);
            }
            candidate.CheckProperties(EventProperties);
            parsed = candidate;
            List<string> devices = DeviceList.TryRead();
            lastDevices = devices == null ? null : new HashSet<string>(devices);
            poller = new Timer(Poll, null, PollMilliseconds, PollMilliseconds);
        }

        private void Poll(object state)
        {
            lock (sync)
            {
                if (poller == null)
                {
                    return;
                }
                List<string> devices = DeviceList.TryRead();
                if (devices == null)
                {
                    // Being written; the next poll sees the result.
                    return;
                }
                var current = new HashSet<string>(devices);
                if (lastDevices != null)
                {
                    ulong now = (ulong)DateTime.UtcNow.ToFileTimeUtc();
                    if (!current.IsSupersetOf(lastDevices))
                    {
                        Report(DeviceRemoval, now);
                    }
                    if (!lastDevices.IsSupersetOf(current))
                    {
                        Report(DeviceArrival, now);
                    }
                }
                lastDevices = current;
            }
        }

        private void Report(ushort eventType, ulong timeCreated)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            values["EventType"] = eventType;
            values["TIME_CREATED"] = timeCreated;
            if (parsed.Matches(values))
            {
                arrived.Enqueue(new ManagementBaseObject(parsed.Select(values)));
                Monitor.PulseAll(sync);
            }
        }
    }

    /// <summary>The device-list file named by WMI_DEVICES_FILE.</summary>
    internal static class DeviceList
    {
        internal const string PathVariable = "WMI_DEVICES_FILE";
        internal const string DefaultPath = "wmi-devices.txt";
        internal static readonly string[] Properties = { "Caption", "Description", "Name" };

        internal static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(PathVariable);
                return string.IsNullOrEmpty(path) ? DefaultPath : path;
            }
        }

        /// <summary>
        /// The non-empty, trimmed lines of the file; an empty list when the file does not exist;
        /// null when it cannot be read now (for instance while this process is writing it).
        /// </summary>
        internal static List<string> TryRead()
        {
            try
            {
                var lines = new List<string>();
                using (var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line.Length > 0)
                        {
                            lines.Add(line);
                        }
                    }
                }
                return lines;
            }
            catch (FileNotFoundException)
            {
                return new List<string>();
            }
            catch (DirectoryNotFoundException)
            {
                return new List<string>();
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        internal static IDictionary<string, object> Describe(string caption)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in Properties)
            {
                values[name] = caption;
            }
            return values;
        }
    }

    internal static class Deadline
    {
        /// <summary>Monitor.Wait takes at most int.MaxValue milliseconds.</summary>
        internal static readonly TimeSpan LongestWait = TimeSpan.FromMilliseconds(int.MaxValue);

        /// <summary>The time a wait of the given length ends; DateTime.MaxValue for no end.</summary>
        internal static DateTime After(TimeSpan timeout)
        {
            DateTime now = DateTime.UtcNow;
            if (timeout < TimeSpan.Zero)
            {
                return now;
            }
            return timeout >= DateTime.MaxValue - now ? DateTime.MaxValue : now + timeout;
        }
    }

    /// <summary>
    /// A WQL SELECT statement: the selected properties, the class, and the WHERE condition as a
    /// test on a property set. WITHIN is read and ignored.
    /// </summary>
    internal sealed class WqlQuery
    {
        private enum Kind { Word, Text, Number, Symbol, End }

        private static readonly string[] Comparisons = { "=", "<>", "!=", "<", ">", "<=", ">=" };

        private struct Token
        {
            public Kind Kind;
            public string Value;

            public Token(Kind kind, string value)
            {
                Kind = kind;
                Value = value;
            }
        }

        private readonly List<Token> tokens;
        private readonly List<string> referenced = new List<string>();
        private int position;
        private List<string> selected;
        private Func<IDictionary<string, object>, bool> condition;

        private WqlQuery(List<Token> tokens)
        {
            this.tokens = tokens;
        }

        public string ClassName { get; private set; }

        public static WqlQuery Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw Invalid("empty query");
            }
            var query = new WqlQuery(Tokenize(text));
            query.ParseSelect();
            return query;
        }

        /// <summary>Throws ManagementException when the query names a property not in the list.</summary>
        public void CheckProperties(ICollection<string> known)
        {
            var all = new List<string>(referenced);
            if (selected != null)
            {
                all.AddRange(selected);
            }
            foreach (string name in all)
            {
                bool found = false;
                foreach (string candidate in known)
                {
                    found |= string.Equals(name, candidate, StringComparison.OrdinalIgnoreCase);
                }
                if (!found)
                {
                    throw Invalid("no property " + name + " in " + ClassName);
                }
            }
        }

        public bool Matches(IDictionary<string, object> values)
        {
            return condition == null || condition(values);
        }

        /// <summary>The selected properties of the given set (all of them for SELECT *).</summary>
        public IDictionary<string, object> Select(IDictionary<string, object> values)
        {
            if (selected == null)
            {
                return values;
            }
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in selected)
            {
                result[name] = values[name];
            }
            return result;
        }

        private static ManagementException Invalid(string detail)
        {
            return new ManagementException("Invalid query: " + detail);
        }

        private static List<Token> Tokenize(string text)
        {
            var result = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                    {
                        i++;
                    }
                    result.Add(new Token(Kind.Word, text.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '-' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    int start = i++;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                    {
                        i++;
                    }
                    result.Add(new Token(Kind.Number, text.Substring(start, i - start)));
                }
                else if (c == '\'' || c == '"')
                {
                    var value = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length)
                        {
                            throw Invalid("unterminated string");
                        }
                        char d = text[i++];
                        if (d == c)
                        {
                            break;
                        }
                        if (d == '\\' && i < text.Length)
                        {
                            d = text[i++];
                        }
                        value.Append(d);
                    }
                    result.Add(new Token(Kind.Text, value.ToString()));
                }
                else
                {
                    string pair = i + 1 < text.Length ? text.Substring(i, 2) : "";
                    if (pair == "<>" || pair == "!=" || pair == "<=" || pair == ">=")
                    {
                        result.Add(new Token(Kind.Symbol, pair));
                        i += 2;
                    }
                    else if ("*,()=<>".IndexOf(c) >= 0)
                    {
                        result.Add(new Token(Kind.Symbol, c.ToString()));
                        i++;
                    }
                    else
                    {
                        throw Invalid("unexpected character '" + c + "'");
                    }
                }
            }
            result.Add(new Token(Kind.End, ""));
            return result;
        }

        private Token Next()
        {
            Token token = tokens[position];
            if (token.Kind != Kind.End)
            {
                position++;
            }
            return token;
        }

        private bool IsWord(string keyword)
        {
            Token token = tokens[position];
            return token.Kind == Kind.Word && string.Equals(token.Value, keyword, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsSymbol(string symbol)
        {
            Token token = tokens[position];
            return token.Kind == Kind.Symbol && token.Value == symbol;
        }

        private void ExpectWord(string keyword)
        {
            if (!IsWord(keyword))
            {
                throw Invalid(keyword + " expected at '" + tokens[position].Value + "'");
            }
            position++;
        }

        private string ExpectName()
        {
            Token token = Next();
            if (token.Kind != Kind.Word)
            {
                throw Invalid("name expected at '" + token.Value + "'");
            }
            return token.Value;
        }

        private void ParseSelect()
        {
            ExpectWord("SELECT");
            if (IsSymbol("*"))
            {
                position++;
            }
            else
            {
                selected = new List<string> { ExpectName() };
                while (IsSymbol(","))
                {
                    position++;
                    selected.Add(ExpectName());
                }
            }
            ExpectWord("FROM");
            ClassName = ExpectName();
            if (IsWord("WITHIN"))
            {
                position++;
                if (Next().Kind != Kind.Number)
                {
                    throw Invalid("number expected after WITHIN");
                }
            }
            if (IsWord("WHERE"))
            {
                position++;
                condition = ParseOr();
            }
            if (tokens[position].Kind != Kind.End)
            {
                throw Invalid("unexpected '" + tokens[position].Value + "'");
            }
        }

        private Func<IDictionary<string, object>, bool> ParseOr()
        {
            Func<IDictionary<string, object>, bool> left = ParseAnd();
            while (IsWord("OR"))
            {
                position++;
                Func<IDictionary<string, object>, bool> first = left;
                Func<IDictionary<string, object>, bool> second = ParseAnd();
                left = values => first(values) || second(values);
            }
            return left;
        }

        private Func<IDictionary<string, object>, bool> ParseAnd()
        {
            Func<IDictionary<string, object>, bool> left = ParseNot();
            while (IsWord("AND"))
            {
                position++;
                Func<IDictionary<string, object>, bool> first = left;
                Func<IDictionary<string, object>, bool> second = ParseNot();
                left = values => first(values) && second(values);
            }
            return left;
        }

        private Func<IDictionary<string, object>, bool> ParseNot()
        {
            if (IsWord("NOT"))
            {
                position++;
                Func<IDictionary<string, object>, bool> inner = ParseNot();
                return values => !inner(values);
            }
            if (IsSymbol("("))
            {
                position++;
                Func<IDictionary<string, object>, bool> inner = ParseOr();
                if (!IsSymbol(")"))
                {
                    throw Invalid(") expected at '" + tokens[position].Value + "'");
                }
                position++;
                return inner;
            }
            return ParseComparison();
        }

        private Func<IDictionary<string, object>, bool> ParseComparison()
        {
            string name = ExpectName();
            referenced.Add(name);

            string op;
            if (IsWord("LIKE"))
            {
                op = "LIKE";
                position++;
            }
            else if (tokens[position].Kind == Kind.Symbol && Array.IndexOf(Comparisons, tokens[position].Value) >= 0)
            {
                op = Next().Value;
            }
            else
            {
                throw Invalid("operator expected at '" + tokens[position].Value + "'");
            }

            Token literal = Next();
            if (literal.Kind != Kind.Text && literal.Kind != Kind.Number)
            {
                throw Invalid("value expected at '" + literal.Value + "'");
            }

            if (op == "LIKE")
            {
                Regex pattern = LikePattern(literal.Value);
                return values =>
                {
                    object value = values[name];
                    return value != null && pattern.IsMatch(Convert.ToString(value, CultureInfo.InvariantCulture));
                };
            }
            return values =>
            {
                int? order = Compare(values[name], literal);
                return order.HasValue && Holds(op, order.Value);
            };
        }

        /// <summary>
        /// Only % and _ are wildcards here. WQL LIKE also treats [ ] ranges and ^ as patterns, but
        /// this stub escapes them and matches them literally.
        /// </summary>
        private static Regex LikePattern(string like)
        {
            var pattern = new StringBuilder("^");
            foreach (char c in like)
            {
                if (c == '%')
                {
                    pattern.Append(".*");
                }
                else if (c == '_')
                {
                    pattern.Append('.');
                }
                else
                {
                    pattern.Append(Regex.Escape(c.ToString()));
                }
            }
            pattern.Append('$');
            return new Regex(pattern.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }

        /// <summary>The order of a value against a literal; null when they cannot be compared.</summary>
        private static int? Compare(object value, Token literal)
        {
            if (value == null)
            {
                return null;
            }
            if (literal.Kind == Kind.Number)
            {
                try
                {
                    decimal number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    return number.CompareTo(decimal.Parse(literal.Value, CultureInfo.InvariantCulture));
                }
                catch (FormatException)
                {
                    return null;
                }
                catch (InvalidCastException)
                {
                    return null;
                }
                catch (OverflowException)
                {
                    return null;
                }
            }
            return string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), literal.Value, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Holds(string op, int order)
        {
            switch (op)
            {
                case "=": return order == 0;
                case "<>":
                case "!=": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                default: return order >= 0;
            }
        }
    }
}
