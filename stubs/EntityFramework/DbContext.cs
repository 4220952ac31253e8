// STAND-IN for the members SimulatorManager uses of Entity Framework 6 (System.Data.Entity).
// EntityFramework 6.4.4 is served, but no EF6 provider for a database server that runs on these
// machines is, so this keeps the rows in PostgreSQL through Npgsql: each DbSet<T> reads the table
// named typeof(T).Name, its columns mapped to the same-named properties. There is no Code First:
// OnModelCreating is never called.
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using Npgsql;

namespace System.Data.Entity
{
    public class DbContext : IDisposable
    {
        private readonly string _connectionString;
        private readonly List<IEntitySet> _sets = new List<IEntitySet>();

        /// <summary>
        /// "name=X" reads the connection string X from the config file; anything else is the
        /// connection string itself. Each DbSet property of the derived context gets its set.
        /// </summary>
        protected DbContext(string nameOrConnectionString)
        {
            const string prefix = "name=";
            _connectionString = nameOrConnectionString;
            if (nameOrConnectionString.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                string name = nameOrConnectionString.Substring(prefix.Length);
                ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
                if (settings == null)
                    throw new InvalidOperationException("No connection string named '" + name + "' could be found in the application config file.");
                _connectionString = settings.ConnectionString;
            }

            foreach (PropertyInfo property in GetType().GetProperties())
            {
                Type type = property.PropertyType;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(DbSet<>))
                {
                    var set = (IEntitySet)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
                    _sets.Add(set);
                    property.SetValue(this, set);
                }
            }
        }

        protected virtual void OnModelCreating(DbModelBuilder modelBuilder)
        {
        }

        /// <summary>
        /// Inserts the added rows, deletes the removed ones and updates the changed ones in one
        /// transaction, and returns how many rows that touched.
        /// </summary>
        public virtual int SaveChanges()
        {
            int count = 0;
            using (NpgsqlConnection connection = OpenConnection())
            using (NpgsqlTransaction transaction = connection.BeginTransaction())
            {
                foreach (IEntitySet set in _sets)
                    count += set.Save(connection);
                transaction.Commit();
            }
            foreach (IEntitySet set in _sets)
                set.AcceptChanges();
            return count;
        }

        public void Dispose()
        {
        }

        internal NpgsqlConnection OpenConnection()
        {
            var connection = new NpgsqlConnection(_connectionString);
            connection.Open();
            return connection;
        }

        internal IEntitySet SetOf(Type entityType)
        {
            return _sets.Find(set => set.ElementType == entityType);
        }
    }

    internal interface IEntitySet
    {
        Type ElementType { get; }
        PropertyInfo Key { get; }
        object Find(object key);
        int Save(NpgsqlConnection connection);
        void AcceptChanges();
    }

    public class DbModelBuilder
    {
    }
}

namespace System.Data.Entity.Infrastructure
{
    public class UnintentionalCodeFirstException : InvalidOperationException
    {
    }
}
