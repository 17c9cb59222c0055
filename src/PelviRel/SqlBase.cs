/*
 * Base class for rows stored in PostgreSQL, together with the static database access they share.
 * Each subclass fills mData from its fields through SetData(index), and after a successful insert,
 * update or load the values are copied to mBase. Three static connections are kept: main, events
 * and photos. All reads use one static reader, so a Select, its Read and Get calls and its
 * CloseSelect must finish before the next Select starts. Errors are logged and reported as false
 * or null rather than thrown.
 */
using System;
using Npgsql;

namespace PelviRel
{
    public abstract class SqlBase
    {
        public int mId = 0;
        protected string[] mBase = null;
        protected string[] mData = null;

        private static NpgsqlConnection mConnection = null;         // main connection
        private static NpgsqlConnection mConnectionEvent = null;    // events connection
        private static NpgsqlConnection mConnectionPhoto = null;    // photo connection
        private static NpgsqlDataReader mReader = null;

        // set ---------------------------------------------------------------

        protected abstract void SetData(int index);

        /// <summary>
        /// Calls the subclass's SetData for every index, so mData holds the current field values in
        /// mFields order.
        /// </summary>
        protected string[] SetData()
        {
            for (int i = 0; i < mData.Length; i++)
                SetData(i);
            return mData;
        }

        protected void SetBase(string[] data)
        {
            // Stores a copy, so later changes to mData do not change mBase.
            mBase = (string[])data.Clone();
        }

        // sql ---------------------------------------------------------------

        protected void Insert(string table, string[] fields, string[] data)
        {
            // Runs on the main connection. Scalar returns null only after an error, and then mId
            // and mBase stay as they were.
            object id = Scalar(mConnection, "INSERT INTO " + table + " (" + string.Join(", ", fields) + ") VALUES (" + string.Join(", ", Array.ConvertAll(data, ToSql)) + ") RETURNING Id");
            if (id == null)
                return;
            mId = Convert.ToInt32(id);
            SetBase(data);
        }

        protected void Update(string table, string[] fields, string[] data)
        {
            string[] set = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
                set[i] = fields[i] + " = " + ToSql(data[i]);
            // mBase is refreshed only when the statement ran without an error.
            if (Execute("UPDATE " + table + " SET " + string.Join(", ", set) + " WHERE Id = " + mId))
                SetBase(data);
        }

        protected void Update(string table, string[] fields, int index)
        {
            // Writes one column from mData[index], so the caller has to fill that slot first.
            if (Execute("UPDATE " + table + " SET " + fields[index] + " = " + ToSql(mData[index]) + " WHERE Id = " + mId))
                mBase[index] = mData[index];
        }

        protected void Delete(string table)
        {
            Execute("DELETE FROM " + table + " WHERE Id = " + mId);
        }

        // static ------------------------------------------------------------

        public static bool Init()
        {
            return Open(ref mConnection, Settings.mBaseExpert);
        }

        public static bool InitEvent()
        {
            // Uses the same database as Init, but on a separate connection.
            return Open(ref mConnectionEvent, Settings.mBaseExpert);
        }

        public static bool InitPhoto()
        {
            return Open(ref mConnectionPhoto, Settings.mBaseExpertPhoto);
        }

        public static bool Select(string table, string[] fields)
        {
            try
            {
                // Id is always column 0, so subclass field i is read at column i + 1.
                mReader = new NpgsqlCommand("SELECT Id, " + string.Join(", ", fields) + " FROM " + table, mConnection).ExecuteReader();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(null, "Select " + table + ": " + ex.Message);
            }
            return false;
        }

        public static bool Read()
        {
            return mReader.Read();
        }

        /// <summary>
        /// The Get helpers turn a database NULL into 0, false, "" or 1900-01-01.
        /// </summary>
        public static int GetInt(int index) { return mReader.IsDBNull(index) ? 0 : Convert.ToInt32(mReader.GetValue(index)); }

        public static long GetLong(int index) { return mReader.IsDBNull(index) ? 0 : Convert.ToInt64(mReader.GetValue(index)); }

        public static byte GetByte(int index) { return mReader.IsDBNull(index) ? (byte)0 : Convert.ToByte(mReader.GetValue(index)); }

        public static bool GetBool(int index) { return !mReader.IsDBNull(index) && Convert.ToBoolean(mReader.GetValue(index)); }

        public static string GetString(int index) { return mReader.IsDBNull(index) ? "" : Convert.ToString(mReader.GetValue(index)); }

        public static DateTime GetDateTime(int index) { return mReader.IsDBNull(index) ? new DateTime(1900, 1, 1) : mReader.GetDateTime(index); }

        public static void CloseSelect()
        {
            mReader.Close();
            mReader = null;
        }

        public static bool Execute(string sql)
        {
            return Execute(mConnection, sql);
        }

        public static bool InsertEvent(string sql)
        {
            return Execute(mConnectionEvent, sql);
        }

        public static void InsertPhoto(DateTime dateTime, Card card, int scanner, int scannerItem, string evt, byte[] data)
        {
            try
            {
                // Only the photo bytes are passed as the @photo parameter; the other values are
                // written into the SQL text. Errors are logged and not rethrown.
                NpgsqlCommand command = new NpgsqlCommand("INSERT INTO Photos (DateTime, Card, Scanner, ScannerItem, Event, Photo) VALUES ('" + Helper.ToDateTimeSQL(dateTime) + "', " + Helper.ToId(card) + ", " + scanner + ", " + scannerItem + ", " + ToSql(evt) + ", @photo)", mConnectionPhoto);
                command.Parameters.AddWithValue("photo", data);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.Error(null, "InsertPhoto: " + ex.Message);
            }
        }

        private static bool Open(ref NpgsqlConnection connection, string database)
        {
            try
            {
                // Host, user and password come from Settings; only the database name differs
                // between connections.
                connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder { Host = Settings.mBaseSource, Database = database, Username = Settings.mBaseUser, Password = Settings.mBasePassword }.ConnectionString);
                connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(null, "Base " + database + ": " + ex.Message);
            }
            return false;
        }

        private static bool Execute(NpgsqlConnection connection, string sql)
        {
            // True for any statement that completes, because Scalar maps a null result to
            // DBNull.Value and keeps null for errors.
            return Scalar(connection, sql) != null;
        }

        private static object Scalar(NpgsqlConnection connection, string sql)
        {
            try
            {
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                    return command.ExecuteScalar() ?? DBNull.Value;
            }
            catch (Exception ex)
            {
                Log.Error(null, ex.Message + " [" + sql + "]");
            }
            return null;
        }

        private static string ToSql(string value)
        {
            // Null or empty values become NULL, and quotes are doubled, so A'1 is written as
            // 'A''1'.
            return string.IsNullOrEmpty(value) ? "NULL" : "'" + value.Replace("'", "''") + "'";
        }
    }
}
