// STAND-IN for Entity Framework 6's DbSet<T> (see DbContext.cs): the rows of the table named
// typeof(T).Name, read on first use. The key is the class's first property; a reference property
// whose type has a set in the same context is filled from that set by the same-named key.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Npgsql;

namespace System.Data.Entity
{
    public class DbSet<TEntity> : IQueryable<TEntity>, IEntitySet where TEntity : class
    {
        private static readonly PropertyInfo[] Columns = typeof(TEntity).GetProperties().Where(p => isColumn(p.PropertyType)).ToArray();
        private static readonly string Table = quote(typeof(TEntity).Name);

        private readonly DbContext _context;
        private readonly List<TEntity> _added = new List<TEntity>();
        private readonly List<TEntity> _removed = new List<TEntity>();
        private List<TEntity> _rows;
        private Dictionary<TEntity, object[]> _loadedValues;
        private IQueryable<TEntity> _query;

        internal DbSet(DbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Add takes null without a check here, unlike EF6's DbSet.Add, which throws
        /// ArgumentNullException.
        /// </summary>
        public TEntity Add(TEntity entity)
        {
            _added.Add(entity);
            return entity;
        }

        /// <summary>
        /// Remove only queues the row, even one never loaded or added, unlike EF6, which throws
        /// InvalidOperationException for an entity the context does not track.
        /// </summary>
        public TEntity Remove(TEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            _removed.Add(entity);
            return entity;
        }

        public Type ElementType { get { return typeof(TEntity); } }
        public Expression Expression { get { return Query.Expression; } }
        public IQueryProvider Provider { get { return Query.Provider; } }
        public IEnumerator<TEntity> GetEnumerator() { return Query.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        PropertyInfo IEntitySet.Key { get { return Columns[0]; } }

        object IEntitySet.Find(object key)
        {
            return Query.FirstOrDefault(row => Equals(Columns[0].GetValue(row), key));
        }

        int IEntitySet.Save(NpgsqlConnection connection)
        {
            int count = 0;
            foreach (TEntity row in _removed)
                count += execute(connection, "DELETE FROM " + Table + " WHERE " + quote(Columns[0].Name) + " = @p0", new[] { Columns[0].GetValue(row) });
            foreach (TEntity row in _added)
                count += execute(connection,
                    "INSERT INTO " + Table + " (" + string.Join(", ", Columns.Select(c => quote(c.Name))) + ") VALUES (" + string.Join(", ", Columns.Select((c, i) => "@p" + i)) + ")",
                    values(row));
            if (_rows != null)
                foreach (TEntity row in _rows.Where(r => !_removed.Contains(r)))
                {
                    object[] current = values(row);
                    if (!current.SequenceEqual(_loadedValues[row]))
                        count += execute(connection,
                            "UPDATE " + Table + " SET " + string.Join(", ", Columns.Select((c, i) => quote(c.Name) + " = @p" + i).Skip(1)) + " WHERE " + quote(Columns[0].Name) + " = @p0",
                            current);
                }
            return count;
        }

        /// <summary>After a save the rows are read again on next use.</summary>
        void IEntitySet.AcceptChanges()
        {
            _added.Clear();
            _removed.Clear();
            _rows = null;
            _query = null;
        }

        /// <summary>
        /// The table is read once and these rows are reused until a save, unlike EF6, where each
        /// enumeration queries the database again.
        /// </summary>
        private IQueryable<TEntity> Query
        {
            get
            {
                if (_query == null)
                {
                    load();
                    _query = _rows.AsQueryable();
                }
                return _query;
            }
        }

        private void load()
        {
            _rows = new List<TEntity>();
            _loadedValues = new Dictionary<TEntity, object[]>();
            using (NpgsqlConnection connection = _context.OpenConnection())
            using (var command = new NpgsqlCommand("SELECT * FROM " + Table, connection))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    TEntity row = Activator.CreateInstance<TEntity>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        PropertyInfo column = Array.Find(Columns, c => c.Name == reader.GetName(i));
                        if (column != null)
                            column.SetValue(row, reader.IsDBNull(i) ? null : reader.GetValue(i));
                    }
                    _rows.Add(row);
                    _loadedValues[row] = values(row);
                }
            }

            foreach (PropertyInfo reference in typeof(TEntity).GetProperties())
            {
                IEntitySet other = _context.SetOf(reference.PropertyType);
                PropertyInfo foreignKey = other == null ? null : typeof(TEntity).GetProperty(other.Key.Name);
                if (foreignKey == null)
                    continue;
                foreach (TEntity row in _rows)
                    reference.SetValue(row, other.Find(foreignKey.GetValue(row)));
            }
        }

        private static object[] values(TEntity row)
        {
            return Columns.Select(c => c.GetValue(row)).ToArray();
        }

        private static int execute(NpgsqlConnection connection, string sql, object[] parameters)
        {
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < parameters.Length; i++)
                    command.Parameters.AddWithValue("p" + i, parameters[i] ?? DBNull.Value);
                return command.ExecuteNonQuery();
            }
        }

        private static bool isColumn(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(decimal);
        }

        private static string quote(string name)
        {
            return "\"" + name + "\"";
        }
    }
}
