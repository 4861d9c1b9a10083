// Stand-in for the NDatabase object database (not served by any registry here): only the members
// VWC calls. A file holds the public read-write properties of each stored object as JSON; it is
// read when opened and, after a Store or Delete (or when new), written when the IOdb is disposed.
// One open at a time per file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Web.Script.Serialization;
using NDatabase.Api;
using NDatabase.Api.Query;

namespace NDatabase
{
    public static class OdbFactory
    {
        static readonly Dictionary<string, object> locks = new Dictionary<string, object>();

        public static IOdb Open(string file)
        {
            string path = Path.GetFullPath(file);
            object fileLock;
            lock (locks)
            {
                if (!locks.TryGetValue(path, out fileLock))
                    locks.Add(path, fileLock = new object());
            }
            Monitor.Enter(fileLock);
            try
            {
                return new Odb(path, fileLock);
            }
            catch
            {
                Monitor.Exit(fileLock);
                throw;
            }
        }
    }

    class Odb : IOdb
    {
        readonly string path;
        readonly object fileLock;
        long nextId = 1;
        bool changed;
        internal readonly List<KeyValuePair<long, object>> objects = new List<KeyValuePair<long, object>>();

        public Odb(string path, object fileLock)
        {
            this.path = path;
            this.fileLock = fileLock;
            changed = !File.Exists(path);
            if (changed)
                return;
            var data = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(path));
            nextId = Convert.ToInt64(data["next"]);
            foreach (Dictionary<string, object> one in (object[])data["objects"])
            {
                Type type = Type.GetType((string)one["type"], true);
                object obj = FormatterServices.GetUninitializedObject(type);
                foreach (var p in (Dictionary<string, object>)one["props"])
                {
                    PropertyInfo pi = type.GetProperty(p.Key);
                    if (pi != null && p.Value != null)
                        pi.SetValue(obj, FromText((string)p.Value, pi.PropertyType));
                }
                objects.Add(new KeyValuePair<long, object>(Convert.ToInt64(one["id"]), obj));
            }
        }

        static object FromText(string text, Type type)
        {
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static string ToText(object val)
        {
            if (val is DateTime)
                return ((DateTime)val).ToString("o", CultureInfo.InvariantCulture);
            return val == null ? null : Convert.ToString(val, CultureInfo.InvariantCulture);
        }

        internal static IEnumerable<PropertyInfo> Properties(object obj)
        {
            return obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
        }

        public IQuery Query<T>()
        {
            return new Query(this, typeof(T));
        }

        public OID Store<T>(T plainObject)
        {
            changed = true;
            OID id = GetObjectId(plainObject);
            if (id != null)
                return id;
            objects.Add(new KeyValuePair<long, object>(nextId, plainObject));
            return new OID(nextId++);
        }

        public void Delete<T>(T plainObject)
        {
            changed = true;
            objects.RemoveAll(o => ReferenceEquals(o.Value, plainObject));
        }

        public OID GetObjectId<T>(T plainObject)
        {
            foreach (var o in objects)
                if (ReferenceEquals(o.Value, plainObject))
                    return new OID(o.Key);
            return null;
        }

        public void Dispose()
        {
            try
            {
                if (!changed)
                    return;
                var list = objects.Select(o => new Dictionary<string, object>
                {
                    { "id", o.Key },
                    { "type", o.Value.GetType().AssemblyQualifiedName },
                    { "props", Properties(o.Value).ToDictionary(p => p.Name, p => (object)ToText(p.GetValue(o.Value))) }
                }).ToList();
                var data = new Dictionary<string, object> { { "next", nextId }, { "objects", list } };
                File.WriteAllText(path, new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(data));
            }
            finally
            {
                Monitor.Exit(fileLock);
            }
        }
    }

    /// <summary>
    /// A query over one stored type; every constraint made from it must hold, and the fields
    /// ordered first sort first.
    /// </summary>
    class Query : IQuery
    {
        readonly Odb odb;
        readonly Type type;
        readonly Query root;
        readonly string field;
        internal readonly List<Constraint> constraints = new List<Constraint>();
        internal readonly List<string> orders = new List<string>();

        public Query(Odb odb, Type type)
        {
            this.odb = odb;
            this.type = type;
            root = this;
        }

        Query(Query root, string field)
        {
            this.root = root;
            this.field = field;
        }

        public IQuery Descend(string attributeName)
        {
            return new Query(root, attributeName);
        }

        public IConstraint Constrain(object value)
        {
            var c = new Constraint(field, value);
            root.constraints.Add(c);
            return c;
        }

        public IQuery OrderAscending()
        {
            root.orders.Add(field);
            return this;
        }

        static object Value(object obj, string name)
        {
            PropertyInfo pi = obj.GetType().GetProperty(name);
            return pi == null ? null : pi.GetValue(obj);
        }

        public IObjectSet<T> Execute<T>()
        {
            IEnumerable<object> found = root.odb.objects.Select(o => o.Value)
                .Where(o => root.type.IsInstanceOfType(o)
                    && root.constraints.All(c => Equals(Value(o, c.Field), c.Value)));
            IOrderedEnumerable<object> sorted = null;
            foreach (string order in root.orders)
            {
                string name = order;
                sorted = sorted == null ? found.OrderBy(o => Value(o, name)) : sorted.ThenBy(o => Value(o, name));
            }
            return new ObjectSet<T>((sorted ?? found).Cast<T>().ToList());
        }
    }

    class Constraint : IConstraint
    {
        public readonly string Field;
        public readonly object Value;

        public Constraint(string field, object value)
        {
            Field = field;
            Value = value;
        }

        public IConstraint Equal()
        {
            return this;
        }

        /// <summary>
        /// This stub ignores the argument. Each Constrain call already adds its condition to the
        /// root query, and Execute requires all of them, so chained conditions still combine as
        /// NDatabase's And does.
        /// </summary>
        public IConstraint And(IConstraint with)
        {
            return this;
        }
    }

    class ObjectSet<T> : IObjectSet<T>
    {
        readonly List<T> items;

        public ObjectSet(List<T> items)
        {
            this.items = items;
        }

        public int Count { get { return items.Count; } }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace NDatabase.Api
{
    using NDatabase.Api.Query;

    public interface IOdb : IDisposable
    {
        IQuery Query<T>();
        OID Store<T>(T plainObject);
        void Delete<T>(T plainObject);
        OID GetObjectId<T>(T plainObject);
    }

    public interface IObjectSet<T> : IEnumerable<T>
    {
        int Count { get; }
    }

    /// <summary>The object's number in its file; it never changes.</summary>
    public class OID
    {
        readonly long id;

        public OID(long id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace NDatabase.Api.Query
{
    public interface IQuery
    {
        IQuery Descend(string attributeName);
        IConstraint Constrain(object value);
        IQuery OrderAscending();
        IObjectSet<T> Execute<T>();
    }

    public interface IConstraint
    {
        IConstraint Equal();
        IConstraint And(IConstraint with);
    }
}
