/*
 * Opens a SQLite file, creating it when absent, and brings two schemas up to date before the
 * connection is used: first the library's own tables, then the application tables a derived class
 * describes. The stored versions of both live in the MetaData table and are read and written
 * through MetadataValues on the same connection. Each missing version step runs as its own
 * transaction. A stored version newer than the code supports throws
 * DatabaseVersionMismatchException, and afterwards Connection keeps the single connection open
 * until Dispose releases it.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Dapper;
using IntercomLib.Data.Repository.Sql.Schema;

namespace IntercomLib.Data.Repository.Sql
{
    public abstract class IclLibSqliteContext : IDisposable
    {
        /// <summary>
        /// Target version of the library schema; each step from 1 up to this needs a case in
        /// UpgradeIclLibDbSchema, or the upgrade throws on the empty script.
        /// </summary>
        private const uint IclDbSchemaVersion = 2;
        private readonly SQLiteConnection _connection;

        protected IclLibSqliteContext(string dbFileName)
        {
            DbFileName = dbFileName;
            // foreign_keys=true turns on SQLite foreign key enforcement for this connection, which
            // the ON DELETE CASCADE clauses in the schema rely on.
            var connectionString = "Data Source=" + DbFileName + ";Version=3;foreign_keys=true";

            // Path.Combine returns DbFileName unchanged when it is absolute, so the check covers
            // relative and absolute names alike; a missing file means a fresh database.
            var createTables = !File.Exists(Path.Combine(Directory.GetCurrentDirectory(), DbFileName));
            if (createTables)
                SQLiteConnection.CreateFile(DbFileName);

            _connection = new SQLiteConnection(connectionString);
            _connection.Open();

            try
            {
                var metadataTableSqlRepository = new MetadataSqlRepository(_connection);
                var metadataValues = new MetadataValues(metadataTableSqlRepository);
                // A fresh file has no MetaData table to read a version from, so every library step
                // runs from 0, and step 1 is the one that creates that table.
                if (createTables)
                {
                    UpgradeIclLibDbSchema(_connection, metadataValues, 0, IclDbSchemaVersion);
                }
                else
                {
                    InitIclLibDb(_connection, metadataValues);
                }

                // Runs on both paths, once the library schema is current. The abstract overrides
                // are called inside this base constructor, before any derived constructor body
                // runs, so they must not depend on state that body sets.
                InitAppDb(_connection, metadataValues);
            }
            catch
            {
                // The object is never handed out, so the connection it opened is released here.
                _connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A missing stored version counts as 0. With 2 supported: stored 2 returns at once, stored
        /// 1 runs step 2 only, and stored 3 throws.
        /// </summary>
        private static void InitIclLibDb(IDbConnection connection, MetadataValues metadataValues)
        {
            var currentDbVersion = metadataValues.IclLibDbSchemaVersion ?? 0;

            switch (currentDbVersion)
            {
                case IclDbSchemaVersion:
                    return;

                case var _ when currentDbVersion > IclDbSchemaVersion:
                    throw new DatabaseVersionMismatchException(
                        DatabaseVersionMismatchException.DatabaseKind.IclLib,
                        currentDbVersion,
                        IclDbSchemaVersion);
                default:
                    UpgradeIclLibDbSchema(connection, metadataValues, currentDbVersion, IclDbSchemaVersion);
                    break;
            }
        }

        protected abstract uint AppDbSchemaVersion { get; }

        /// <summary>
        /// Returns the SQL for the single step that brings the application schema to the given
        /// version; null or empty makes that step throw and roll back.
        /// </summary>
        protected abstract string GetAppDbSchemaUpgradeScript(uint appDbSchemaVersion);

        private void InitAppDb(IDbConnection connection, MetadataValues metadataValues)
        {
            var currentDbVersion = metadataValues.ApplicationDbSchemaVersion ?? 0;

            switch (currentDbVersion)
            {
                // The supported version comes from an abstract property, not a constant, so it
                // can't be a case label and is tested with when guards instead.
                case var _ when currentDbVersion == AppDbSchemaVersion:
                    return;

                case var _ when currentDbVersion > AppDbSchemaVersion:
                    throw new DatabaseVersionMismatchException(
                        DatabaseVersionMismatchException.DatabaseKind.Application,
                        currentDbVersion,
                        AppDbSchemaVersion);

                default:
                    UpgradeAppDbSchema(connection, metadataValues, currentDbVersion, AppDbSchemaVersion);
                    break;
            }
        }

        public string DbFileName { get; }

        /// <summary>
        /// Runs steps currentVersion+1 through updateToVersion, each in its own transaction that
        /// also stores the new version through the metadata repository on this same connection. A
        /// failing step therefore rolls back both its script and its version, earlier steps stay
        /// committed, and the next start resumes after the last committed step. From 0 to 2 this
        /// runs step 1, then step 2.
        /// </summary>
        private static void UpgradeIclLibDbSchema(IDbConnection connection, MetadataValues metadataValues, uint currentVersion, uint updateToVersion)
        {
            for (var updateStep = currentVersion + 1; updateStep <= updateToVersion; updateStep++)
            {
                try
                {
                    string sqlUpgradeStatement;

                    switch (updateStep)
                    {
                        case 1:
                            sqlUpgradeStatement = IclUpdateScript0001.UpdateScript;
                            break;

                        case 2:
                            sqlUpgradeStatement = IclUpdateScript0002.UpdateScript;
                            break;
                        default:
                            sqlUpgradeStatement = string.Empty;
                            break;
                    }

                    connection.Execute("BEGIN TRANSACTION");

                    if (string.IsNullOrEmpty(sqlUpgradeStatement))
                    {
                        throw new Exception(
                            $"UpgradeIclLibDbSchema error: Update script is null or empty. " +
                            $"DbUpdate status: currentVersion: {currentVersion}, updateToVersion: {updateToVersion}, updateStep: {updateStep}");
                    }

                    connection.Execute(sqlUpgradeStatement);

                    metadataValues.IclLibDbSchemaVersion = updateStep;

                }
                catch
                {
                    connection.Execute("ROLLBACK;");
                    throw;
                }

                connection.Execute("COMMIT");
            }
        }
        private void UpgradeAppDbSchema(IDbConnection connection, MetadataValues metadataValues, uint currentVersion, uint updateToVersion)
        {
            for (var updateStep = currentVersion + 1; updateStep <= updateToVersion; updateStep++)
            {
                // Unlike the library upgrade, the script is fetched before the transaction opens,
                // so an exception from the override leaves with no transaction to roll back.
                var sqlUpgradeStatement = GetAppDbSchemaUpgradeScript(updateStep);

                try
                {
                    connection.Execute("BEGIN TRANSACTION");

                    if (string.IsNullOrEmpty(sqlUpgradeStatement))
                    {
                        throw new Exception(
                            $"UpgradeAppDbSchema error: Update script is null or empty. " +
                            $"DbUpdate status: currentVersion: {currentVersion}, updateToVersion: {updateToVersion}, updateStep: {updateStep}");
                    }

                    connection.Execute(sqlUpgradeStatement);

                    metadataValues.ApplicationDbSchemaVersion = updateStep;
                }
                catch
                {
                    connection.Execute("ROLLBACK;");
                    throw;
                }

                connection.Execute("COMMIT");
            }
        }

        /// <summary>
        /// Reopens a closed connection, and closes then reopens a broken one, before returning it;
        /// busy states pass straight through, and any other state value throws.
        /// </summary>
        public SQLiteConnection Connection
        {
            get
            {
                switch (_connection.State)
                {
                    case ConnectionState.Closed:
                        _connection.Open();
                        break;
                    case ConnectionState.Broken:
                        _connection.Close();
                        _connection.Open();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                    case ConnectionState.Open:
                    case ConnectionState.Connecting:
                    case ConnectionState.Executing:
                    case ConnectionState.Fetching:
                        break;
                }

                return _connection;
            }
        }

        public void CloseConnection()
        {
            // The property reopens a closed or broken connection first and this then closes it;
            // the next read of Connection opens it again.
            Connection.Close();
        }

        public void Dispose()
        {
            if (_connection == null)
                return;

            _connection.Close();
            _connection.Dispose();
        }
    }

    /// <summary>
    /// Thrown during construction when a stored schema version is newer than the code supports;
    /// Kind says whether the library schema or the application schema is ahead.
    /// </summary>
    public class DatabaseVersionMismatchException : Exception
    {
        public DatabaseKind Kind { get; }
        public uint CurrentVersion { get; }
        public uint SupportedVersion { get; }

        public enum DatabaseKind
        {
            IclLib,
            Application
        }

        /// <summary>
        /// Static because it runs in the base constructor call, before the instance exists.
        /// Example: Application, 3, 2 gives "Current application database version is higher and not
        /// compatible with the version of this application. Database version: 3, supported version:
        /// 2."
        /// </summary>
        private static string FormatMessage(DatabaseKind kind, uint current, uint supported)
        {
            return "Current " + (kind == DatabaseKind.IclLib ? "ICL library" : "application") +
                " database version is higher and not compatible with the version of this application. " +
                $"Database version: {current}, supported version: {supported}.";
        }

        public DatabaseVersionMismatchException(DatabaseKind kind, uint current, uint supported)
            : base(FormatMessage(kind, current, supported))
        {
            Kind = kind;
            CurrentVersion = current;
            SupportedVersion = supported;
        }
    }
}
