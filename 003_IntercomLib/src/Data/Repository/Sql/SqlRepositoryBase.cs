/*
 * Provides generic insert, update, delete and read over one table; a derived repository supplies
 * only the table name and an entity's column values. Add and Update build their SQL text from the
 * keys GetContentValues returns and bind the values as Dapper parameters of the same names. Every
 * statement runs on the connection given to the constructor, inside the transaction when one is
 * passed.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Dapper;
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Interfaces;

namespace IntercomLib.Data.Repository.Sql
{
    public abstract class SqlRepositoryBase<TEntity> : IRepository<TEntity> where TEntity : EntityBase
    {
        protected SqlRepositoryBase(DbConnection databaseConnection)
        {
            Connection = databaseConnection;
        }

        public readonly DbConnection Connection;

        public virtual uint Add(TEntity entity, System.Data.IDbTransaction transaction = null)
        {
            var contentValues = GetContentValues(entity);
            var insertColumnString = string.Join(",", contentValues.Keys);

            var insertValuesString = string.Join(",", contentValues.Keys.Select(x => "@" + x));

            var sql =
                $"INSERT INTO {TableName} ({insertColumnString}) VALUES ({insertValuesString}) RETURNING Id;";

            var dbParameters = new DynamicParameters();
            foreach (var contentValue in contentValues.Values)
            {
                dbParameters.Add($"@{contentValue.Key}", contentValue.Value);
            }

            return Connection.ExecuteScalar<uint>(sql, dbParameters, transaction);
        }

        public int Update(TEntity entity, System.Data.IDbTransaction transaction = null)
        {
            var contentValues = GetContentValues(entity);

            // Id is not among the keys, so it is never overwritten; it is bound separately for the
            // WHERE clause. An Id with no row updates nothing and returns 0.
            var updateContents = string.Join(",", contentValues.Values.Select((x) => (x.Key + "=@" + x.Key)));
            var sql = $"UPDATE {TableName} SET {updateContents} WHERE Id = @Id;";

            var dbParameters = new DynamicParameters();
            dbParameters.Add("Id", entity.Id);
            foreach (var contentValue in contentValues.Values)
            {
                dbParameters.Add($"@{contentValue.Key}", contentValue.Value);
            }

            // Returns the number of changed rows.
            return Connection.Execute(sql, dbParameters, transaction);
        }

        /// <summary>
        /// Only entity.Id is used; returns 1 when the row existed and 0 otherwise.
        /// </summary>
        public int Remove(TEntity entity, System.Data.IDbTransaction transaction = null)
        {
            return Connection.Execute($"DELETE FROM {TableName} WHERE Id = @Id",
                param: new { Id = entity.Id },
                transaction: transaction);
        }
        /// <summary>
        /// Deletes every row, then compacts the file with VACUUM unless a transaction is passed in.
        /// </summary>
        public int RemoveAll(System.Data.IDbTransaction transaction = null)
        {
            var res = Connection.Execute($"DELETE FROM {TableName}",
                transaction: transaction);

            // SQLite refuses VACUUM inside an open transaction, so the file is compacted only when
            // no transaction is passed in.
            if (transaction == null)
                Connection.Execute("vacuum",
                    transaction: transaction);
            return res;
        }

        /// <summary>
        /// Columns map onto TEntity properties by name.
        /// </summary>
        public IEnumerable<TEntity> GetAll()
        {
            return Connection.Query<TEntity>($"SELECT * FROM {TableName}");
        }

        /// <summary>
        /// Yields null when no row has this Id.
        /// </summary>
        public TEntity GetById(long id)
        {
            var sql = $"SELECT * FROM {TableName} WHERE Id = @Id";
            return Connection.QuerySingleOrDefault<TEntity>(sql, new { Id = id });
        }

        protected abstract ContentValues GetContentValues(TEntity entity);

        protected abstract string TableName { get; }
    }
}
