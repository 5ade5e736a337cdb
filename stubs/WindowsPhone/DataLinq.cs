// Stand-in for LINQ to SQL on Windows Phone (System.Data.Linq): a DataContext on isostore:/NAME.sdf
// kept as a SQLite file in the isolated-storage folder, through Microsoft.Data.Sqlite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
    }
}

namespace System.Data.Linq
{
    public class DataContext : IDisposable
    {
        readonly string file;
        readonly List<Action<SqliteConnection>> changes = new List<Action<SqliteConnection>>();
        //交给调用者的行和它们当时的列值，SubmitChanges 据此更新改过的列
        readonly List<(object Row, object[] Values)> rows = new List<(object, object[])>();

        public DataContext(string fileOrConnection)
        {
            file = Path.Combine(IsolatedStorageSettings.Folder, fileOrConnection.Substring(fileOrConnection.IndexOf("isostore:/") + 10));
            foreach (FieldInfo f in Tables)
                f.SetValue(this, Activator.CreateInstance(f.FieldType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null));
        }

        IEnumerable<FieldInfo> Tables => GetType().GetFields().Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Table<>));

        public bool DatabaseExists() => File.Exists(file);

        public void CreateDatabase()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            foreach (Type t in Tables.Select(f => f.FieldType.GetGenericArguments()[0]))
                Run(c => Command(c, "CREATE TABLE " + Name(t) + " (" + string.Join(", ", Columns(t).Select(p => p.Name
                    + (p.GetCustomAttribute<ColumnAttribute>().IsPrimaryKey ? " INTEGER PRIMARY KEY AUTOINCREMENT" : p.PropertyType == typeof(string) ? " TEXT" : " INTEGER"))) + ")").ExecuteNonQuery());
        }

        /// <summary>
        /// Unlike LINQ to SQL, which wraps a submit in one transaction, each command here stands
        /// alone: if one fails, earlier ones stay applied and the queued changes are not cleared.
        /// </summary>
        public void SubmitChanges() => Run(c =>
        {
            changes.ForEach(change => change(c));
            changes.Clear();
            foreach ((object row, object[] values) in rows)
            {
                PropertyInfo[] columns = Columns(row.GetType());
                for (int i = 0; i < columns.Length; i++)
                    if (!Equals(columns[i].GetValue(row), values[i]))
                    {
                        values[i] = columns[i].GetValue(row);
                        // Each changed column gets its own UPDATE keyed only on the primary key,
                        // with none of LINQ to SQL's check against the original values.
                        Command(c, "UPDATE " + Name(row.GetType()) + " SET " + columns[i].Name + " = @p0 WHERE " + Key(row.GetType()).Name + " = @p1", values[i], Key(row.GetType()).GetValue(row)).ExecuteNonQuery();
                    }
            }
        });

        /// <summary>
        /// Does nothing, because every read or write opens and closes its own connection.
        /// </summary>
        public void Dispose() { }

        internal static string Name(Type t) => t.GetCustomAttribute<TableAttribute>().Name ?? t.Name;
        internal static PropertyInfo[] Columns(Type t) => t.GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute))).ToArray();
        internal static PropertyInfo Key(Type t) => Columns(t).First(p => p.GetCustomAttribute<ColumnAttribute>().IsPrimaryKey);

        internal void Change(Action<SqliteConnection> change) => changes.Add(change);
        internal void Track(object row) => rows.Add((row, Columns(row.GetType()).Select(p => p.GetValue(row)).ToArray()));

        internal void Run(Action<SqliteConnection> work)
        {
            using SqliteConnection c = new SqliteConnection("Data Source=" + file);
            c.Open();
            work(c);
        }

        internal static SqliteCommand Command(SqliteConnection c, string sql, params object[] values)
        {
            SqliteCommand command = c.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }
    }

    //查询时读库里现有的行，和 LINQ to SQL 在数据库里执行查询一样
    public class Table<TEntity> : IEnumerable<TEntity> where TEntity : new()
    {
        readonly DataContext context;
        readonly string name = DataContext.Name(typeof(TEntity));
        readonly PropertyInfo[] columns = DataContext.Columns(typeof(TEntity));
        internal Table(DataContext context) { this.context = context; }

        public void InsertOnSubmit(TEntity entity) => context.Change(c =>
        {
            PropertyInfo[] given = columns.Where(p => !p.GetCustomAttribute<ColumnAttribute>().IsDbGenerated).ToArray();
            long id = (long)DataContext.Command(c, "INSERT INTO " + name + " (" + string.Join(", ", given.Select(p => p.Name)) + ") VALUES ("
                + string.Join(", ", given.Select((p, i) => "@p" + i)) + "); SELECT last_insert_rowid()", given.Select(p => p.GetValue(entity)).ToArray()).ExecuteScalar();
            foreach (PropertyInfo p in columns.Except(given)) p.SetValue(entity, Convert.ChangeType(id, p.PropertyType));
            context.Track(entity);
        });

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            PropertyInfo key = DataContext.Key(typeof(TEntity));
            foreach (object id in entities.Select(e => key.GetValue(e)).ToList())
                context.Change(c => DataContext.Command(c, "DELETE FROM " + name + " WHERE " + key.Name + " = @p0", id).ExecuteNonQuery());
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            List<TEntity> found = new List<TEntity>();
            context.Run(c =>
            {
                SqliteDataReader reader = DataContext.Command(c, "SELECT * FROM " + name).ExecuteReader();
                while (reader.Read())
                {
                    // Unlike LINQ to SQL, which returns the same tracked object for a key it has
                    // already read, each enumeration builds fresh objects and tracks them all.
                    TEntity entity = new TEntity();
                    foreach (PropertyInfo p in columns) p.SetValue(entity, reader.IsDBNull(reader.GetOrdinal(p.Name)) ? null : Convert.ChangeType(reader[p.Name], p.PropertyType));
                    context.Track(entity);
                    found.Add(entity);
                }
            });
            return found.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
