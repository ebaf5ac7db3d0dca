// Stand-in for Spring.NET's ADO.NET support (Spring.Data), which NuGet does not serve here. The
// database is the ADO.NET provider factory and connection string of a DbProvider from the objects
// file; every call opens its own connection.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Common.Logging;
using Spring.Data.Common;

namespace Spring.Data
{
    public interface IRowCallback
    {
        void ProcessRow(IDataReader reader);
    }
}

namespace Spring.Data.Common
{
    public class DbProvider
    {
        public DbProviderFactory Factory { get; private set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// The assembly-qualified name of the provider's factory, whose static Instance is used.
        /// </summary>
        public string FactoryType
        {
            set { Factory = (DbProviderFactory)Type.GetType(value, true).GetField("Instance").GetValue(null); }
        }
    }

    public interface IDbParameters
    {
        IList<DbParameter> Parameters { get; }
    }

    public interface IDbParameterConfigurer
    {
        IDbParameterConfigurer Name(string name);
        IDbParameterConfigurer Type(DbType type);
        IDbParameterConfigurer Value(object value);
    }

    public interface IDbParametersBuilder
    {
        IDbParameterConfigurer Create();
        IDbParameters GetParameters();
    }

    /// <summary>
    /// Create() adds a provider parameter; Name, Type and Value set the one added last.
    /// </summary>
    public class DbParametersBuilder : IDbParametersBuilder, IDbParameterConfigurer, IDbParameters
    {
        private readonly DbProviderFactory Factory;
        private readonly List<DbParameter> _Parameters = new List<DbParameter>();

        public DbParametersBuilder(DbProviderFactory factory)
        {
            Factory = factory;
        }

        public IList<DbParameter> Parameters
        {
            get { return _Parameters; }
        }

        /// <summary>
        /// With no parameter created yet, Name, Type and Value throw ArgumentOutOfRangeException
        /// from the list index. In Spring.NET each configurer that Create returns keeps its own
        /// parameter, so changing an earlier one later works there, whereas here it changes the
        /// last one added.
        /// </summary>
        private DbParameter Last
        {
            get { return _Parameters[_Parameters.Count - 1]; }
        }

        public IDbParameterConfigurer Create()
        {
            _Parameters.Add(Factory.CreateParameter());
            return this;
        }

        public IDbParameterConfigurer Name(string name)
        {
            Last.ParameterName = name;
            return this;
        }

        public IDbParameterConfigurer Type(DbType type)
        {
            Last.DbType = type;
            return this;
        }

        public IDbParameterConfigurer Value(object value)
        {
            Last.Value = value;
            return this;
        }

        public IDbParameters GetParameters()
        {
            return this;
        }
    }
}

namespace Spring.Data.Generic
{
    public delegate T RowMapperDelegate<T>(IDataReader reader, int rowNum);

    public abstract class AdoDaoSupport
    {
        protected readonly ILog log;
        private AdoTemplate _AdoTemplate;

        protected AdoDaoSupport()
        {
            log = LogManager.GetLogger(GetType());
        }

        public DbProvider DbProvider
        {
            // Setting a provider builds a new AdoTemplate; the provider cannot be read back here,
            // unlike Spring.NET's AdoDaoSupport, whose getter returns the template's provider.
            set { _AdoTemplate = new AdoTemplate(value); }
        }

        public AdoTemplate AdoTemplate
        {
            get { return _AdoTemplate; }
        }

        protected IDbParametersBuilder CreateDbParametersBuilder()
        {
            return new DbParametersBuilder(_AdoTemplate.DbProvider.Factory);
        }
    }

    public class AdoTemplate
    {
        public AdoTemplate(DbProvider dbProvider)
        {
            DbProvider = dbProvider;
        }

        public DbProvider DbProvider { get; private set; }

        public IList<T> QueryWithRowMapperDelegate<T>(CommandType cmdType, string sql, RowMapperDelegate<T> rowMapper)
        {
            return QueryWithRowMapperDelegate(cmdType, sql, rowMapper, null);
        }

        public IList<T> QueryWithRowMapperDelegate<T>(CommandType cmdType, string sql, RowMapperDelegate<T> rowMapper, IDbParameters parameters)
        {
            return Execute(cmdType, sql, parameters, delegate(DbCommand command)
            {
                List<T> rows = new List<T>();
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) rows.Add(rowMapper(reader, rows.Count));
                }
                return rows;
            });
        }

        /// <summary>
        /// Calls the callback once for each row that the reader still gives after the last call.
        /// </summary>
        public void QueryWithRowCallback(CommandType cmdType, string sql, IRowCallback callback)
        {
            Execute(cmdType, sql, null, delegate(DbCommand command)
            {
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) callback.ProcessRow(reader);
                }
                return 0;
            });
        }

        public object ExecuteScalar(CommandType cmdType, string sql, IDbParameters parameters)
        {
            return Execute(cmdType, sql, parameters, delegate(DbCommand command) { return command.ExecuteScalar(); });
        }

        private T Execute<T>(CommandType cmdType, string sql, IDbParameters parameters, Func<DbCommand, T> action)
        {
            using (DbConnection connection = DbProvider.Factory.CreateConnection())
            {
                connection.ConnectionString = DbProvider.ConnectionString;
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandType = cmdType;
                    command.CommandText = sql;
                    if (parameters != null)
                    {
                        foreach (DbParameter parameter in parameters.Parameters) command.Parameters.Add(parameter);
                    }
                    return action(command);
                }
            }
        }
    }
}
