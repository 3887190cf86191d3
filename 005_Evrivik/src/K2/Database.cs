/*
 * Provides an abstract data-access base that a provider subclass completes by supplying
 * connection, command and parameter objects, after which this class reads and writes configuration
 * objects, enumerations, icons, localized captions and per-user settings. Two connections are
 * kept: a general one that NewCommand creates and opens lazily whenever it is handed a null
 * connection, and a separate settings connection whose prepared commands are built on first use
 * and dropped together on close. Enumeration loading and settings access serialize on separate
 * lock objects, while object, relation and icon writes run without a lock on the general
 * connection. Most readers and settings writers pass failures to the Exception event and rethrow
 * only when no handler is attached. Cached caption and description lists filled by
 * LoadObjectLanguages feed the loaders, so translated text replaces the stored default wherever an
 * entry exists.
 */
namespace Evrivik.K2
{
    public abstract class Database : System.IDisposable
    {
        #region variables

        /// <summary>
        /// Set only by Dispose; no method here checks it before running a command.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Language passed to Enum.SetValueCaption, loaded by the parameterless LoadObjectLanguages
        /// and used by SaveObjectCaption(IObject) when it writes captions.
        /// </summary>
        protected int currentLanguageId;
        /// <summary>
        /// Captions saved under this language are written into the Objects row itself; any other
        /// language goes to the ObjectLanguages table instead.
        /// </summary>
        protected int defaultLanguageId;
        /// <summary>
        /// Shared general connection, created and opened by NewCommand on the first call that
        /// passes a null connection, and then left open across calls until ConnectionString changes
        /// or Dispose runs.
        /// </summary>
        protected System.Data.Common.DbConnection connection;
        /// <summary>
        /// Separate connection used only by the UserSettings commands, so their transaction is kept
        /// apart from the general connection; created by InitializeSettingsConnection and set to
        /// null by CloseSettingsConnection.
        /// </summary>
        protected System.Data.Common.DbConnection SettingsConnection;
        /// <summary>
        /// Transaction begun by SaveSettingsSection and SaveSettingsParameter; the erase methods
        /// attach it to their command only while its Connection is non-null, which is how an erase
        /// called from inside a save joins that save's transaction.
        /// </summary>
        protected System.Data.Common.DbTransaction SettingsTransaction;
        protected string connectionString = string.Empty;
        protected object enumLock = new object();
        /// <summary>
        /// Guards SettingsConnection, the five cached settings commands and SettingsTransaction.
        /// Monitor locks are reentrant, so the save methods can call the erase methods and
        /// InitializeSettingsConnection while already holding it.
        /// </summary>
        protected object settingsLock = new object();

        protected System.Data.Common.DbCommand CommandEnumValuesSelect;
        protected System.Data.Common.DbCommand CommandEnumValueLanguagesSelect;
        /// <summary>
        /// These five are built by InitializeSettingsConnection on SettingsConnection and set to
        /// null together by CloseSettingsConnection, so they are always rebuilt as a group on the
        /// current settings connection.
        /// </summary>
        protected System.Data.Common.DbCommand CommandSectionParametersSelect;
        protected System.Data.Common.DbCommand CommandSectionParameterValueSelect;
        protected System.Data.Common.DbCommand CommandEraseSection;
        protected System.Data.Common.DbCommand CommandEraseSectionParameter;
        protected System.Data.Common.DbCommand CommandInsertSectionParameter;

        #endregion
        #region Constructors / Destructor
        /// <summary>
        /// Leaves connectionString empty and both language ids at zero; ConnectionString must be
        /// assigned before the first command, because NewConnection copies whatever string is
        /// stored at that moment.
        /// </summary>
        public Database()
        {
        }
        /// <summary>
        /// Only stores the values; no connection is created or opened until the first command needs
        /// one.
        /// </summary>
        public Database(string ConnectionString, int CurrentLanguageId, int DefaultLanguageId)
        {
            connectionString = ConnectionString;
            currentLanguageId = CurrentLanguageId;
            defaultLanguageId = DefaultLanguageId;
        }
        #endregion
        #region Properties

        /// <summary>
        /// The setter closes each connection under its own lock and points any connection object
        /// that already exists at the new string. Cached commands stay bound to those same objects.
        /// Later calls that go through NewCommand with a null connection reopen the general
        /// connection, and InitializeSettingsConnection reopens the settings one.
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                // lock enumerations
                lock (enumLock)
                {
                    // A DbConnection only accepts a new ConnectionString while closed, so the
                    // close has to come before the assignment.
                    CloseConnection(connection);
                    if (connection != null)
                        connection.ConnectionString = value;

                    connectionString = value;
                }
                // lock settings
                lock (settingsLock)
                {
                    CloseConnection(SettingsConnection);
                    if (SettingsConnection != null)
                        SettingsConnection.ConnectionString = value;
                    connectionString = value;
                }
            }
        }
        /// <summary>
        /// Changing the id does not reload objectCaptions or objectDescriptions; the parameterless
        /// LoadObjectLanguages must run again for GetObjectCaption to return text in the new
        /// language.
        /// </summary>
        public int CurrentLanguageId
        {
            get
            {
                return currentLanguageId;
            }
            set
            {
                currentLanguageId = value;
            }
        }
        public bool Disposed
        {
            get { return disposed; }
        }
        #endregion
        #region Static methods

        /// <summary>
        /// Wraps the value in double quotes and doubles each inner quote, so a"b becomes "a""b". A
        /// null value throws NullReferenceException.
        /// </summary>
        protected static string QuoteString(string value)
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a '...' literal: O'Brien becomes
        /// O''Brien. Null comes back as null, which string.Format renders as nothing, so the
        /// literal ends up as ''.
        /// </summary>
        protected static string SqlText(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Swallows any error from Close, so cleanup paths such as Dispose and the ConnectionString
        /// setter carry on even when a connection is already broken.
        /// </summary>
        protected static void CloseConnection(System.Data.Common.DbConnection Connection)
        {
            if (Connection != null)
            {
                try
                {
                    Connection.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Any error from Close is swallowed. LoadEnumValues closes the same reader once in the try
        /// block and again in finally; any error from that second call is swallowed as well.
        /// </summary>
        protected static void CloseReader(System.Data.Common.DbDataReader Reader)
        {
            if (Reader != null)
            {
                try { Reader.Close(); }
                catch { }
            }
        }

        #endregion

        #region Events

        public delegate void ExceptionEventHandler(Database database, System.Exception exception);
        public event ExceptionEventHandler Exception;
        /// <summary>
        /// Returns true only when a subscriber was invoked. Callers read that as "handled" and skip
        /// their rethrow; with no subscriber they rethrow the original exception.
        /// </summary>
        protected virtual bool OnException(System.Exception e)
        {
            if (Exception != null)
            {
                Exception(this, e);
                return true;
            }
            else
                return false;
        }

        #endregion

        #region New objects methods

        /// <summary>
        /// Builds the object through the subclass factory and copies the current connectionString
        /// into it, but does not open it.
        /// </summary>
        protected System.Data.Common.DbConnection NewConnection()
        {
            var c = CreateConnection();
            c.ConnectionString = connectionString;
            return c;
        }

        /// <summary>
        /// A non-null Connection is bound as given, whatever its state, which is how the settings
        /// commands are tied to SettingsConnection. With null, the command uses the shared general
        /// connection, which is created on first use; only a Closed state causes Open to be called.
        /// </summary>
        protected System.Data.Common.DbCommand NewCommand(string commandText,
            System.Data.Common.DbConnection Connection)
        {
            var c = CreateCommand();
            c.CommandText = commandText;
            if (Connection == null)
            {
                if (connection == null)
                    connection = NewConnection();
                Connection = connection;
                if (Connection.State == System.Data.ConnectionState.Closed)
                    Connection.Open();
            }
            c.Connection = Connection;
            return c;
        }
        /// <summary>
        /// Fills name, DbType and value on a provider parameter; the callers keep the parameter and
        /// later change only its Value.
        /// </summary>
        protected System.Data.Common.DbParameter NewParameter(string name, System.Data.DbType type, 
            object value)
        {
            System.Data.Common.DbParameter p = CreateParameter();
            p.ParameterName = name;
            p.DbType = type;
            p.Value = value;
            return p;
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Each subclass returns its provider's concrete connection type; NewConnection then sets
        /// the connection string on it.
        /// </summary>
        protected abstract System.Data.Common.DbConnection CreateConnection();

        protected abstract System.Data.Common.DbCommand CreateCommand();

        protected abstract System.Data.Common.DbParameter CreateParameter();

        #endregion

        #region Enum methods

        /// <summary>
        /// LoadEnums reads ordinals 0, 1, 2 and 4 (Id, Caption, Name, Description); TypeIdEx at
        /// ordinal 3 is selected but not read there.
        /// </summary>
        protected virtual string GetEnumsSelect()
        {
            return "SELECT [Id], [Caption], [Name], [TypeIdEx], [Description] FROM EnumsView";
        }
        /// <summary>
        /// Column order matters because LoadEnumValues reads by ordinal: 0 Value, 1 Name, 2 IconId,
        /// 3 ForeColor, 4 BackColor, 5 Data, 6 ChildEnumId.
        /// </summary>
        protected virtual string GetEnumValuesSelect()
        {
            return "SELECT [Value], [Name], [IconId], [ForeColor], [BackColor], [Data], ChildEnumId FROM EnumValues WHERE EnumId = @Id";
        }
        protected virtual string GetEnumValueLanguagesSelect()
        {
            return "SELECT [Value], [LanguageId], [Caption] FROM EnumValueLanguages WHERE EnumId = @Id";
        }

        /// <summary>
        /// Works in two passes over the same enum id. The first adds every value with an empty
        /// caption. The second hands each (value, language, caption) row to Enum.SetValueCaption
        /// together with currentLanguageId. Values are appended to Enum.Values without clearing it
        /// first.
        /// </summary>
        public virtual void LoadEnumValues(Classes.Enum Enum)
        {
            lock (enumLock)
            {
                System.Data.Common.DbDataReader reader = null;

                try
                {
                    // Prepared once with a placeholder @Id of 0; later calls only swap the value.
                    // Passing null binds the command to the general connection.
                    if (CommandEnumValuesSelect == null)
                    {
                        CommandEnumValuesSelect = NewCommand(GetEnumValuesSelect(), null);
                        CommandEnumValuesSelect.Parameters.Add(NewParameter("@Id", System.Data.DbType.Int32, 0));
                    }

                    CommandEnumValuesSelect.Parameters["@Id"].Value = Enum.Id;
                    reader = CommandEnumValuesSelect.ExecuteReader();
                    while (reader.Read())
                    {
                        // Colors are stored as ARGB integers, so -65536 (0xFFFF0000) becomes
                        // opaque red. The child enum is resolved through the owning list by the id
                        // in ordinal 6. GetString and GetInt32 throw on a NULL column, so every
                        // column must hold a value.
                        Enum.Values.Add(reader.GetInt32(0), "", reader.GetString(1), reader.GetInt32(2), 
                            System.Drawing.Color.FromArgb(reader.GetInt32(3)), 
                            System.Drawing.Color.FromArgb(reader.GetInt32(4)), reader.GetString(5), 
                            Enum.EnumList.GetById(reader.GetInt32(6)));
                    }

                    // The first reader is closed before the second command runs, because a
                    // connection generally cannot execute another command while one of its readers
                    // is still open.
                    CloseReader(reader);

                    if (CommandEnumValueLanguagesSelect == null)
                    {
                        CommandEnumValueLanguagesSelect = NewCommand(GetEnumValueLanguagesSelect(), null);
                        CommandEnumValueLanguagesSelect.Parameters.Add(NewParameter("@Id", System.Data.DbType.Int32, 0));
                    }

                    CommandEnumValueLanguagesSelect.Parameters["@Id"].Value = Enum.Id;
                    reader = CommandEnumValueLanguagesSelect.ExecuteReader();
                    while (reader.Read())
                    {
                        Enum.SetValueCaption(reader.GetInt32(0), reader.GetInt32(1), 
                            reader.GetString(2), currentLanguageId);
                    }
                }
                catch (System.Exception e)
                {
                    // Whether or not a handler consumes the error, finally still closes whichever
                    // reader is current.
                    if (!OnException(e))
                        throw;
                }
                finally
                {
                    CloseReader(reader);
                }
            }
        }

        #endregion

        #region RTU methods

        protected virtual string GetRTUSectionsSelect()
        {
            return "SELECT [Id], [Caption], [Name], [Address], [IconId], [Description] FROM RTUSectionsView " +
                "WHERE [ObjectTypeIdEx] = @ObjectTypeIdEx ORDER BY [Address]";
        }

        /// <summary>
        /// SectionIds is placed verbatim between the IN parentheses; LoadConfDefiniton passes
        /// Definition.Sections.ToString() here.
        /// </summary>
        protected virtual string GetRTUItemsSelect(string SectionIds)
        {
            return "SELECT [Id], [Caption], [Name], [SectionId], [Address], [IconId], [Settings], [Description] " +
                "FROM RTUItemsView WHERE [SectionId] IN (" + SectionIds + ") ORDER BY [SectionId], [Address]";
        }

        /// <summary>
        /// Rows come out grouped by section and sorted by [Order] within each section, so
        /// AddParameter sees each section's parameters in their stored order.
        /// </summary>
        protected virtual string GetRTUParametersSelect(string SectionIds)
        {
            return "SELECT [Id], [Caption], [Name], [TypeIdEx], [SectionId], [Size], [EnumId], [Settings], " +
                "[Format], [Description] FROM RTUParametersView WHERE [SectionId] IN (" + SectionIds +
                ") ORDER BY [SectionId], [Order]";
        }

        /// <summary>
        /// Ordered by section, then item, then [Order], so each item receives its parameter values
        /// in stored order.
        /// </summary>
        protected virtual string GetRTUItemParametersSelect(string SectionIds)
        {
            return "SELECT [Id], [SectionId], [ItemId], [Value] FROM RTUItemParametersView " +
                "WHERE [SectionId] IN (" + SectionIds + ") ORDER BY [SectionId], [ItemId], [Order]";
        }

        /// <summary>
        /// Runs arbitrary statement text on the shared general connection. The command is disposed
        /// afterwards, but the connection stays open for later calls.
        /// </summary>
        public void ExecuteQuery(string query)
        {
            System.Data.Common.DbCommand command = null;
            try
            {
                command = NewCommand(query, null);
                command.ExecuteNonQuery();
            }
            catch (System.Exception e)
            {
                if (!OnException(e))
                    throw;
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                    command = null;
                }
            }
        }

        /// <summary>
        /// Runs four queries in a fixed order: sections, items, parameters, then per-item parameter
        /// values. Each later pass looks up objects created by an earlier one, so the order cannot
        /// change; rows whose section, item or parameter is not found are skipped. Captions and
        /// descriptions pass through the language caches. Definition.Initialize runs after a full
        /// load or after a handled exception, but not after the early return for zero sections.
        /// </summary>
        public void LoadConfDefiniton(Config5.ConfDefinition Definition)
        {
            System.Data.Common.DbDataReader reader = null;
            try
            {
                System.Data.Common.DbCommand command = NewCommand(GetRTUSectionsSelect(), null);
                // The definition's Type is cast to int to match the integer ObjectTypeIdEx column.
                command.Parameters.Add(NewParameter("@ObjectTypeIdEx", System.Data.DbType.Int32, (int)Definition.Type));
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    Definition.AddSection(reader.GetInt32(0), GetObjectCaption(reader.GetInt32(0), reader.GetString(1)),
                        reader.GetString(2), reader.GetInt32(3), reader.GetInt32(4), GetObjectDescription(reader.GetInt32(0), reader.GetString(5)));
                }
                CloseReader(reader);

                // With no sections, the remaining queries would have no ids to place inside IN (),
                // so loading stops here.
                if (Definition.Sections.Count == 0)
                    return;

                // Ordinal 3 is SectionId; AddItem gets Address from ordinal 4, IconId from 5 and
                // Settings from 6.
                reader = NewCommand(GetRTUItemsSelect(Definition.Sections.ToString()), null).ExecuteReader();
                while (reader.Read())
                {
                    Config5.ConfSection section = Definition.Sections[reader.GetInt32(3)];
                    if (section != null)
                        section.AddItem(reader.GetInt32(0), GetObjectCaption(reader.GetInt32(0), 
                            reader.GetString(1)), reader.GetString(2), reader.GetInt32(4), 
                            reader.GetInt32(5), reader.GetInt32(6), GetObjectDescription(reader.GetInt32(0), 
                            reader.GetString(7)));
                }
                CloseReader(reader);

                // Ordinal 4 is SectionId here; AddParameter receives TypeIdEx from 3, Size from 5,
                // EnumId from 6, Settings from 7 and Format from 8.
                reader = NewCommand(GetRTUParametersSelect(Definition.Sections.ToString()), null).ExecuteReader();
                while (reader.Read())
                {
                    Config5.ConfSection section = Definition.Sections[reader.GetInt32(4)];
                    if (section != null)
                        section.AddParameter(reader.GetInt32(0), GetObjectCaption(reader.GetInt32(0), 
                            reader.GetString(1)), reader.GetString(2), reader.GetInt32(3), reader.GetInt32(5), 
                            reader.GetInt32(6), reader.GetInt32(7), reader.GetString(8), 
                            GetObjectDescription(reader.GetInt32(0), reader.GetString(9)));
                }
                CloseReader(reader);

                reader = NewCommand(GetRTUItemParametersSelect(Definition.Sections.ToString()), null).ExecuteReader();
                while (reader.Read())
                {
                    Config5.ConfSection section = Definition.Sections[reader.GetInt32(1)];
                    if (section != null)
                    {
                        // Both the item (ordinal 2) and the parameter (ordinal 0) are looked up
                        // within the same section, so a value row whose parameter belongs to
                        // another section is dropped.
                        Config5.ConfItem item = section.Items[reader.GetInt32(2)];
                        Config5.ConfParameter parameter = section.Parameters[reader.GetInt32(0)];
                        if ((item != null) && (parameter != null))
                            item.AddParameter(parameter, reader.GetString(3));
                    }
                }
            }
            catch (System.Exception e)
            {
                if (!OnException(e))
                    throw;
            }
            finally
            {
                CloseReader(reader);
            }
            Definition.Initialize();
        }

        #endregion
        #region Settings methods

        public virtual string GetSectionParametersSelect()
        {
            return "SELECT [Parameter], [Value] FROM UserSettings WHERE [Username] = @UserId AND " + 
                "[Section] = @Section";
        }

        public virtual string GetSectionParameterValueSelect()
        {
            return "SELECT [Value] FROM UserSettings WHERE [Username] = @UserId AND [Section] = @Section " + 
                "AND [Parameter] = @Parameter";
        }

        /// <summary>
        /// Can be called repeatedly: it creates the settings connection once, reopens it whenever
        /// it is not Open, and builds only the commands that are still null, each with empty-string
        /// placeholders. Every settings method calls it first, so after CloseSettingsConnection the
        /// next call rebuilds everything.
        /// </summary>
        private void InitializeSettingsConnection()
        {
            lock (settingsLock)
            {
                if (SettingsConnection == null)
                {
                    SettingsConnection = NewConnection();
                    SettingsConnection.ConnectionString = connectionString;
                }
                // Covers a connection closed by the ConnectionString setter, which closes the
                // connection but leaves the object and the cached commands in place.
                if (SettingsConnection.State != System.Data.ConnectionState.Open)
                    SettingsConnection.Open();
                if (CommandSectionParametersSelect == null)
                {
                    CommandSectionParametersSelect = NewCommand(GetSectionParametersSelect(),
                        SettingsConnection);
                    CommandSectionParametersSelect.Parameters.Add(NewParameter("@UserId",
                        System.Data.DbType.String, string.Empty));
                    CommandSectionParametersSelect.Parameters.Add(NewParameter("@Section",
                        System.Data.DbType.String, string.Empty));
                }
                if (CommandSectionParameterValueSelect == null)
                {
                    CommandSectionParameterValueSelect = NewCommand(GetSectionParameterValueSelect(),
                        SettingsConnection);
                    CommandSectionParameterValueSelect.Parameters.Add(NewParameter("@UserId",
                        System.Data.DbType.String, string.Empty));
                    CommandSectionParameterValueSelect.Parameters.Add(NewParameter("@Section",
                        System.Data.DbType.String, string.Empty));
                    CommandSectionParameterValueSelect.Parameters.Add(NewParameter("@Parameter",
                        System.Data.DbType.String, string.Empty));
                }
                if (CommandEraseSection == null)
                {
                    CommandEraseSection = NewCommand(GetEraseSectionQuery(), SettingsConnection);
                    CommandEraseSection.Parameters.Add(NewParameter("@UserId", System.Data.DbType.String,
                        string.Empty));
                    CommandEraseSection.Parameters.Add(NewParameter("@Section", System.Data.DbType.String,
                        string.Empty));
                }
                if (CommandEraseSectionParameter == null)
                {
                    CommandEraseSectionParameter = NewCommand(GetEraseSectionParameterQuery(),
                        SettingsConnection);
                    CommandEraseSectionParameter.Parameters.Add(NewParameter("@UserId",
                        System.Data.DbType.String, string.Empty));
                    CommandEraseSectionParameter.Parameters.Add(NewParameter("@Section",
                        System.Data.DbType.String, string.Empty));
                    CommandEraseSectionParameter.Parameters.Add(NewParameter("@Parameter",
                        System.Data.DbType.String, string.Empty));
                }
                if (CommandInsertSectionParameter == null)
                {
                    CommandInsertSectionParameter = NewCommand(GetInsertSectionParameterQuery(),
                        SettingsConnection);
                    CommandInsertSectionParameter.Parameters.Add(NewParameter("@UserId",
                        System.Data.DbType.String, string.Empty));
                    CommandInsertSectionParameter.Parameters.Add(NewParameter("@Section",
                        System.Data.DbType.String, string.Empty));
                    CommandInsertSectionParameter.Parameters.Add(NewParameter("@Parameter",
                        System.Data.DbType.String, string.Empty));
                    CommandInsertSectionParameter.Parameters.Add(NewParameter("@Value",
                        System.Data.DbType.String, string.Empty));
                }
            }
        }
        /// <summary>
        /// Setting the commands to null forces InitializeSettingsConnection to rebuild them against
        /// a new connection; the old command objects are only dropped, not disposed.
        /// </summary>
        private void CloseSettingsConnection()
        {
            lock (settingsLock)
            {
                CloseConnection(SettingsConnection);
                SettingsConnection = null;

                CommandSectionParametersSelect = null;
                CommandSectionParameterValueSelect = null;
                CommandEraseSection = null;
                CommandEraseSectionParameter = null;
                CommandInsertSectionParameter = null;
            }
        }
        /// <summary>
        /// Erases the section in Settings before querying, so when the query fails and a handler
        /// consumes the error, the section stays empty rather than stale. Each row is stored
        /// through SetString(section, parameter, value); a NULL Value column makes GetString throw.
        /// </summary>
        public void LoadSettingsSection(string userId, Classes.Settings Settings, string section)
        {
            lock (settingsLock)
            {
                System.Data.Common.DbDataReader reader = null;

                try
                {
                    Settings.EraseSection(section);
                    InitializeSettingsConnection();
                    CommandSectionParametersSelect.Parameters["@UserId"].Value = userId;
                    CommandSectionParametersSelect.Parameters["@Section"].Value = section;
                    reader = CommandSectionParametersSelect.ExecuteReader();
                    while (reader.Read())
                        Settings.SetString(section, reader.GetString(0), reader.GetString(1));
                }
                catch (System.Exception e)
                {
                    if (!OnException(e))
                        throw;
                }
                finally
                {
                    CloseReader(reader);
                }
            }
        }
        /// <summary>
        /// Has no try/catch, so errors propagate directly and never reach the Exception event.
        /// ExecuteScalar yields null when no row matches, so the method returns null; a NULL Value
        /// column arrives as DBNull and makes the string cast throw InvalidCastException.
        /// </summary>
        public string LoadSettingsParameterValue(string userId, string section, string parameter)
        {
            lock (settingsLock)
            {
                InitializeSettingsConnection();
                CommandSectionParameterValueSelect.Parameters["@UserId"].Value = userId;
                CommandSectionParameterValueSelect.Parameters["@Section"].Value = section;
                CommandSectionParameterValueSelect.Parameters["@Parameter"].Value = parameter;
                return (string)CommandSectionParameterValueSelect.ExecuteScalar();
            }
        }
        protected virtual string GetEraseSectionQuery()
        {
            return "DELETE FROM UserSettings WHERE [Username] = @UserId AND [Section] = @Section";
        }
        /// <summary>
        /// When called from SaveSettingsSection, it runs inside that method's open transaction;
        /// when called on its own, it runs outside any transaction.
        /// </summary>
        public void EraseSettingsSection(string userId, string section)
        {
            lock (settingsLock)
            {
                try
                {
                    InitializeSettingsConnection();
                    // A transaction whose Connection reads null is treated as finished and is not
                    // attached, so an erase called on its own runs without one.
                    if ((SettingsTransaction != null) && (SettingsTransaction.Connection != null))
                        CommandEraseSection.Transaction = SettingsTransaction;
                    else
                        CommandEraseSection.Transaction = null;
                    CommandEraseSection.Parameters["@UserId"].Value = userId;
                    CommandEraseSection.Parameters["@Section"].Value = section;
                    CommandEraseSection.ExecuteNonQuery();
                }
                catch (System.Exception e)
                {
                    if (!OnException(e))
                        throw;
                }
            }
        }
        protected virtual string GetEraseSectionParameterQuery()
        {
            return "DELETE FROM UserSettings WHERE [Username] = @UserId AND [Section] = @Section AND " + 
                "[Parameter] = @Parameter";
        }
        /// <summary>
        /// Follows the same transaction rule as EraseSettingsSection, but removes a single
        /// parameter row instead of the whole section.
        /// </summary>
        public void EraseSettingsParameter(string userId, string section, string parameter)
        {
            lock (settingsLock)
            {
                try
                {
                    InitializeSettingsConnection();
                    if ((SettingsTransaction != null) && (SettingsTransaction.Connection != null))
                        CommandEraseSectionParameter.Transaction = SettingsTransaction;
                    else
                        CommandEraseSectionParameter.Transaction = null;
                    CommandEraseSectionParameter.Parameters["@UserId"].Value = userId;
                    CommandEraseSectionParameter.Parameters["@Section"].Value = section;
                    CommandEraseSectionParameter.Parameters["@Parameter"].Value = parameter;
                    CommandEraseSectionParameter.ExecuteNonQuery();
                }
                catch (System.Exception e)
                {
                    if (!OnException(e))
                        throw;
                }
            }
        }
        protected virtual string GetInsertSectionParameterQuery()
        {
            return
                "INSERT INTO UserSettings([Username], [Section], [Parameter], [Value]) " +
                    "VALUES(@UserId, @Section, @Parameter, @Value)";
        }
        /// <summary>
        /// Replaces a whole section as one transaction: delete all of the user's rows for the
        /// section, insert one row per parameter, then commit. On failure it attempts a rollback,
        /// ignores any rollback error, and then raises or rethrows. If a subscriber consumes an
        /// erase failure inside EraseSettingsSection, control returns here and the inserts still
        /// run.
        /// </summary>
        public void SaveSettingsSection(string userId, Classes.Section Section)
        {
            lock (settingsLock)
            {
                InitializeSettingsConnection();
                // BeginTransaction sits outside the try block, so a failure to begin propagates
                // directly without a rollback attempt or the Exception event.
                SettingsTransaction = SettingsConnection.BeginTransaction();
                try
                {
                    EraseSettingsSection(userId, Section.Name);
                    // Assigned explicitly because providers such as SqlClient reject a command on
                    // a connection with a pending local transaction unless the command carries
                    // that transaction.
                    CommandInsertSectionParameter.Transaction = SettingsTransaction;
                    CommandInsertSectionParameter.Parameters["@UserId"].Value = userId;
                    CommandInsertSectionParameter.Parameters["@Section"].Value = Section.Name;
                    // Only @Parameter and @Value change on each pass. An empty section simply
                    // deletes the existing rows and commits, leaving no rows for it.
                    foreach (Classes.Parameter p in Section)
                    {
                        CommandInsertSectionParameter.Parameters["@Parameter"].Value = p.Name;
                        CommandInsertSectionParameter.Parameters["@Value"].Value = p.Value;
                        CommandInsertSectionParameter.ExecuteNonQuery();
                    }
                    SettingsTransaction.Commit();
                }
                catch (System.Exception e)
                {
                    try
                    {
                        SettingsTransaction.Rollback();
                    }
                    catch  {}
                    if (!OnException(e))
                        throw;
                }
            }
        }
        /// <summary>
        /// Same delete-then-insert pattern for a single parameter, so writes through this method
        /// leave one row per (user, section, parameter) in the table.
        /// </summary>
        public void SaveSettingsParameter(string userId, string section, string parameter, string value)
        {
            lock (settingsLock)
            {
                InitializeSettingsConnection();
                SettingsTransaction = SettingsConnection.BeginTransaction();
                try
                {
                    EraseSettingsParameter(userId, section, parameter);
                    CommandInsertSectionParameter.Transaction = SettingsTransaction;
                    CommandInsertSectionParameter.Parameters["@UserId"].Value = userId;
                    CommandInsertSectionParameter.Parameters["@Section"].Value = section;
                    CommandInsertSectionParameter.Parameters["@Parameter"].Value = parameter;
                    CommandInsertSectionParameter.Parameters["@Value"].Value = value;
                    CommandInsertSectionParameter.ExecuteNonQuery();
                    SettingsTransaction.Commit();
                }
                catch (System.Exception e)
                {
                    try
                    {
                        SettingsTransaction.Rollback();
                    }
                    catch { }
                    if (!OnException(e))
                        throw;
                }
            }
        }

        #endregion
        #region IDisposable members

        /// <summary>
        /// Closes and disposes the general connection, drops the cached enum commands, and closes
        /// the settings connection with its commands. It takes neither lock, and calling it again
        /// simply repeats the same steps.
        /// </summary>
        public void Dispose()
        {
            CloseConnection(connection);
            if (connection != null)
                connection.Dispose();

            CommandEnumValuesSelect = null;
            CommandEnumValueLanguagesSelect = null;

            CloseSettingsConnection();

            disposed = true;
        }

        #endregion
        #region Update methods

        /// <summary>
        /// Writes caption and description straight into the Objects row; SaveObjectCaption uses it
        /// only for the default language.
        /// </summary>
        protected virtual string GetUpdateObjectCaption(int Id, string Caption, string Description)
        {
            return string.Format("UPDATE Objects SET [Caption] = '{0}', [Description] = '{1}' WHERE Id = {2}",
                SqlText(Caption), SqlText(Description), Id);
        }
        public void SaveObjectCaption(Classes.IObject Object)
        {
            SaveObjectCaption(Object.Id, currentLanguageId, Object.Caption, Object.Description);
        }

        /// <summary>
        /// For the default language, the Objects row is updated. For any other language, the (Id,
        /// LanguageId) row in ObjectLanguages is deleted and re-inserted unless both strings are
        /// empty. Example: default 1, LanguageId 2, Caption "" and Description "" deletes the row
        /// and inserts nothing, so GetObjectCaption falls back to the default text. A null Caption
        /// is not equal to string.Empty, so it is inserted as ''.
        /// </summary>
        public void SaveObjectCaption(int Id, int LanguageId, string Caption, string Description)
        {
            if (LanguageId == defaultLanguageId)
                UpdateObjectCaption(Id, Caption, Description);
            else
            {
                var c = NewCommand(GetDeleteObjectLanguages(Id, LanguageId), null);
                // One command is reused for both statements by swapping CommandText between
                // executions.
                c.ExecuteNonQuery();
                if ((Caption != string.Empty) || (Description != string.Empty))
                {
                    c.CommandText = GetInsertObjectLanguages(Id, LanguageId, Caption, Description);
                    c.ExecuteNonQuery();
                }
            }
        }

        protected void UpdateObjectCaption(int Id, string Caption, string Description)
        {
            var c = NewCommand(GetUpdateObjectCaption(Id, Caption, Description), null);
            c.ExecuteNonQuery();
        }

        /// <summary>
        /// An Id of 0 marks a new object: it receives MAX(Id)+1 and is inserted, so with a current
        /// maximum of 41 the object gets 42, and with an empty table it gets 1. Otherwise the
        /// caption is saved through the language-aware SaveObjectCaption, and the remaining columns
        /// are updated.
        /// </summary>
        public void SaveObject(Classes.IObject Object)
        {
            System.Data.Common.DbCommand c;
            if (Object.Id == 0)
            {
                // The id is written back into the object before the INSERT, so InsertSection,
                // InsertItem and InsertParameter reuse it for their own rows.
                Object.Id = ObjectsMaxId() + 1;
                c = NewCommand(GetInsertObject(Object), null);
            }
            else
            {
                SaveObjectCaption(Object);
                c = NewCommand(GetUpdateObject(Object), null);
            }
            c.ExecuteNonQuery();
        }

        /// <summary>
        /// Active is always written as 1. String fields go through SqlText; numeric fields are
        /// formatted straight into the text.
        /// </summary>
        protected virtual string GetInsertObject(Classes.IObject Object)
        {
            return string.Format("INSERT INTO Objects(Id, Caption, [Name], TypeId, TypeIdEx, ParentId, " +
                "[Active], [Address], [Description]) VALUES({0}, '{1}', '{2}', {3}, {4}, {5}, 1, {6}, '{7}')",
                Object.Id, SqlText(Object.Caption), SqlText(Object.Name), Object.TypeId, Object.TypeIdEx, Object.ParentId,
                Object.Address, SqlText(Object.Description));
        }

        public void DeleteObjectRelation(Classes.IObject Parent, Classes.IObject Child)
        {
            var c = NewCommand(GetDeleteObjectRelation(Parent, Child), null);
            c.ExecuteNonQuery();
        }

        protected virtual string GetDeleteObjectRelation(Classes.IObject Parent, Classes.IObject Child)
        {
            return string.Format("DELETE FROM ObjectRelations WHERE ParentId = {0} AND ChildId = {1}",
                Parent.Id, Child.Id);
        }

        /// <summary>
        /// Deleting first means the (Parent, Child) pair ends with exactly one relation row after
        /// the insert, whatever rows existed before.
        /// </summary>
        public void InsertObjectRelation(Classes.IObject Parent, Classes.IObject Child, int Order,
            string Value)
        {
            DeleteObjectRelation(Parent, Child);
            var c = NewCommand(GetInsertObjectRelation(Parent, Child, Order, Value), null);
            c.ExecuteNonQuery();
        }

        protected virtual string GetInsertObjectRelation(Classes.IObject Parent, Classes.IObject Child,
            int Order, string Value)
        {
            return string.Format("INSERT INTO ObjectRelations(ParentId, [Order], ChildId, [Value]) " +
                "VALUES({0}, {1}, {2}, '{3}')", Parent.Id, Order, Child.Id, SqlText(Value));
        }

        public void UpdateObjectRelation(Classes.IObject Parent, Classes.IObject Child, string Value)
        {
            var c = NewCommand(GetUpdateObjectRelation(Parent, Child, Value), null);
            c.ExecuteNonQuery();
        }

        protected virtual string GetUpdateObjectRelation(Classes.IObject Parent, Classes.IObject Child, 
            string Value)
        {
            return string.Format("UPDATE ObjectRelations SET [Value] = '{0}' WHERE ParentId = {1} AND " +
                "ChildId = {2}", SqlText(Value), Parent.Id, Child.Id);
        }

        public void UpdateObjectRelationOrder(Classes.IObject Parent, Classes.IObject Child, int Order)
        {
            var c = NewCommand(GetUpdateObjectRelation(Parent, Child, Order), null);
            c.ExecuteNonQuery();
        }

        protected virtual string GetUpdateObjectRelation(Classes.IObject Parent, Classes.IObject Child, 
            int Order)
        {
            // The [Order] <> {0} condition makes the statement touch no row when the order is
            // already equal to the new value.
            return string.Format("UPDATE ObjectRelations SET [Order] = {0} WHERE ParentId = {1} AND " +
                "ChildId = {2} AND [Order] <> {0}", Order, Parent.Id, Child.Id);
        }

        protected virtual string GetObjectsMaxId()
        {
            return "SELECT MAX(Id) FROM Objects";
        }

        /// <summary>
        /// MAX over an empty table returns NULL, which arrives as DBNull and is mapped to 0. The
        /// (int) unboxing requires the provider to return an Int32; any other boxed numeric type
        /// makes it throw InvalidCastException.
        /// </summary>
        public int ObjectsMaxId()
        {
            var c = NewCommand(GetObjectsMaxId(), null);
            object o = c.ExecuteScalar();
            if ((o == null) || (o is System.DBNull))
                return 0;
            else
                return (int)o;
        }

        /// <summary>
        /// SaveObject runs first so a new section gets its id, and the RTUSections row then shares
        /// that Objects id. For a section that already has an id, SaveObject updates the Objects
        /// row and the RTUSections insert still runs.
        /// </summary>
        public void InsertSection(Config5.ConfSection Section)
        {
            SaveObject(Section);
            var c = NewCommand(GetInsertSection(Section), null);
            c.ExecuteNonQuery();
        }

        protected virtual string GetInsertSection(Config5.ConfSection Section)
        {
            return string.Format("INSERT INTO RTUSections(Id, ObjectTypeIdEx, IconId) VALUES({0}, {1}, {2})",
                Section.Id, Section.TypeIdEx, Section.IconId);
        }

        /// <summary>
        /// Updates the Objects row through SaveObject and then only IconId in RTUSections;
        /// ObjectTypeIdEx is left unchanged.
        /// </summary>
        public void UpdateSection(Config5.ConfSection Section)
        {
            SaveObject(Section);
            var c = NewCommand(GetUpdateSection(Section), null);
            c.ExecuteNonQuery();
        }

        protected virtual string GetUpdateSection(Config5.ConfSection Section)
        {
            return string.Format("UPDATE RTUSections SET IconId = {0} WHERE Id = {1}", Section.IconId,
                Section.Id);
        }

        protected virtual string GetUpdateObject(Classes.IObject Object)
        {
            return string.Format("UPDATE Objects SET [Name] = '{0}', TypeIdEx = {1}, ParentId = {2}, " +
                "[Address] = {3} WHERE Id = {4}", SqlText(Object.Name), Object.TypeIdEx, Object.ParentId,
                Object.Address, Object.Id);
        }

        /// <summary>
        /// Same two-step pattern as InsertSection: the Objects row first, then an RTUItems row with
        /// the same Id.
        /// </summary>
        public void InsertItem(Config5.ConfItem Item)
        {
            SaveObject(Item);
            var c = NewCommand(GetInsertItem(Item), null);
            c.ExecuteNonQuery();
        }

        protected virtual string GetInsertItem(Config5.ConfItem Item)
        {
            // Settings is cast to int so the value is written as its number.
            return string.Format("INSERT INTO RTUItems(Id, IconId, Settings) VALUES({0}, {1}, {2})", Item.Id,
                Item.IconId, (int)Item.Settings);
        }

        public void UpdateItem(Config5.ConfItem Item)
        {
            SaveObject(Item);
            var c = NewCommand(GetUpdateItem(Item), null);
            c.ExecuteNonQuery();
        }

        protected virtual string GetUpdateItem(Config5.ConfItem Item)
        {
            return string.Format("UPDATE RTUItems SET IconId = {0}, Settings = {1} WHERE Id = {2}",
                Item.IconId, (int)Item.Settings, Item.Id);
        }

        /// <summary>
        /// This statement deletes only the Objects row; RTU rows, relations and language rows are
        /// not touched here.
        /// </summary>
        public void DeleteObject(Classes.IObject Object)
        {
            var c = NewCommand(GetDeleteObject(Object), null);
            c.ExecuteNonQuery();
        }

        protected virtual string GetDeleteObject(Classes.IObject Object)
        {
            return string.Format("DELETE FROM Objects WHERE Id = {0}", Object.Id);
        }

        /// <summary>
        /// Creates the Objects row through SaveObject, then the RTUParameters row; the [Order]
        /// column receives the current count of the section's parameter list.
        /// </summary>
        public void InsertParameter(Config5.ConfParameter Parameter)
        {
            SaveObject(Parameter);
            var c = NewCommand(GetInsertParameter(Parameter), null);
            c.ExecuteNonQuery();
        }

        private string GetInsertParameter(Config5.ConfParameter Parameter)
        {
            // [Order] is the section's parameter count at the moment of the call; for example, a
            // list holding 3 entries writes Order 3.
            return string.Format("INSERT INTO RTUParameters(Id, [Order], [Size], EnumId, [Settings], [Format]) " +
                "VALUES({0}, {1}, {2}, {3}, {4}, '{5}')", Parameter.Id, Parameter.Section.Parameters.Count,
                    Parameter.Size, Parameter.EnumId, (int)Parameter.Settings, SqlText(Parameter.Format.Text));
        }

        public void UpdateParameter(Config5.ConfParameter Parameter)
        {
            SaveObject(Parameter);
            var c = NewCommand(GetUpdateParameter(Parameter), null);
            c.ExecuteNonQuery();
        }

        private string GetUpdateParameter(Config5.ConfParameter Parameter)
        {
            return string.Format("UPDATE RTUParameters SET [Size] = {0}, EnumId = {1}, [Settings] = {2}, " +
                "[Format] = '{3}' WHERE Id = {4}", Parameter.Size, Parameter.EnumId,
                (int)Parameter.Settings, SqlText(Parameter.Format.Text), Parameter.Id);
        }

        /// <summary>
        /// Appends to enumList without clearing it first. Captions and descriptions pass through
        /// the language caches, so LoadObjectLanguages should run beforehand for translated text to
        /// appear.
        /// </summary>
        public void LoadEnums(Classes.EnumList enumList)
        {
            lock (enumLock)
            {
                System.Data.Common.DbDataReader reader = null;
                try
                {
                    reader = NewCommand(GetEnumsSelect(), null).ExecuteReader();
                    while (reader.Read())
                    {
                        enumList.Add(reader.GetInt32(0), GetObjectCaption(reader.GetInt32(0), reader.GetString(1)),
                            reader.GetString(2), GetObjectDescription(reader.GetInt32(0), reader.GetString(4)));
                    }
                }
                catch (System.Exception e)
                {
                    if (!OnException(e))
                        throw;
                }
                finally
                {
                    CloseReader(reader);
                }
            }
        }

        protected virtual string GetUpdateParameterOrder(Config5.ConfParameter Parameter, int Order)
        {
            return string.Format("UPDATE RTUParameters SET [Order] = {0} WHERE Id = {1} AND [Order] <> {0}",
                Order, Parameter.Id);
        }

        /// <summary>
        /// With no item, the order is stored on the parameter's RTUParameters row. With an item, it
        /// is stored on the ObjectRelations row that has the item as parent and the parameter as
        /// child.
        /// </summary>
        public void UpdateParameterOrder(Config5.ConfParameter Parameter, Config5.ConfItem Item, int Order)
        {
            if (Item == null)
            {
                var c = NewCommand(GetUpdateParameterOrder(Parameter, Order), null);
                c.ExecuteNonQuery();
            }
            else
                UpdateObjectRelationOrder(Item, Parameter, Order);
        }

        /// <summary>
        /// Deletes the rows stored under EditedValue (the old key) before inserting under
        /// Value.Value, so a value can be renumbered: EditedValue 5 and Value.Value 7 removes the
        /// rows for 5 and writes the rows for 7. One caption row is then inserted per entry in
        /// Languages. No transaction spans these statements.
        /// </summary>
        public void SaveEnumValue(Classes.Enum Enum, Classes.EnumValue Value, int EditedValue, int[] Languages)
        {
            DeleteEnumValue(Enum, EditedValue);
            var c = NewCommand(GetInsertEnumValue(Enum, Value), null);
            c.ExecuteNonQuery();
            for (int i = 0; i < Languages.Length; i++)
            {
                c.CommandText = GetInsertEnumValueLanguages(Enum, Value, Languages[i],
                    Value.GetCaption(Languages[i]));
                c.ExecuteNonQuery();
            }
        }

        private string GetInsertEnumValueLanguages(Classes.Enum Enum, Classes.EnumValue Value, 
            int LanguageId, string Caption)
        {
            return string.Format("INSERT INTO EnumValueLanguages(EnumId, [Value], LanguageId, Caption) " +
                "VALUES({0}, {1}, {2}, '{3}')", Enum.Id, Value.Value, LanguageId, SqlText(Caption));
        }

        private string GetDeleteEnumValueLanguages(Classes.Enum Enum, int Value)
        {
            return string.Format("DELETE FROM EnumValueLanguages WHERE EnumId = {0} AND [Value] = {1}",
                Enum.Id, Value);
        }

        private string GetDeleteEnumValue(Classes.Enum Enum, int Value)
        {
            return string.Format("DELETE FROM EnumValues WHERE EnumId = {0} AND [Value] = {1}", Enum.Id, Value);
        }

        private string GetInsertEnumValue(Classes.Enum Enum, Classes.EnumValue Value)
        {
            // Colors are written with ToArgb, the integer form that LoadEnumValues turns back with
            // Color.FromArgb.
            return string.Format("INSERT INTO EnumValues(EnumId, [Value], [Name], IconId, BackColor, " +
                "ForeColor, [Data], ChildEnumId) VALUES({0}, {1}, '{2}', {3}, {4}, {5}, '{6}', {7})",
                Enum.Id, Value.Value, SqlText(Value.Name), Value.IconId, Value.BackColor.ToArgb(),
                Value.ForeColor.ToArgb(), SqlText(Value.Data), Value.ChildEnumId);
        }

        /// <summary>
        /// Removes the value from both tables, so no caption rows remain for a deleted value.
        /// </summary>
        public void DeleteEnumValue(Classes.Enum Enum, int Value)
        {
            var c = NewCommand(this.GetDeleteEnumValue(Enum, Value), null);
            c.ExecuteNonQuery();
            c.CommandText = this.GetDeleteEnumValueLanguages(Enum, Value);
            c.ExecuteNonQuery();
        }

        /// <summary>
        /// Each icon is placed at the ImageList index equal to its id, and gaps are padded with
        /// Empty. Example: with 2 images already present and rows for ids 0 and 4, id 0 replaces
        /// index 0, while id 4 adds Empty at indexes 2 and 3 and then the image at 4. Any error
        /// silently ends loading and keeps the icons loaded so far.
        /// </summary>
        public void LoadIcons(System.Windows.Forms.ImageList ImageList, System.Drawing.Image Empty)
        {
            try
            {
                System.Data.Common.DbDataReader reader = NewCommand(GetSelectIcons(), null).ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string data = reader.GetString(1);
                        System.Drawing.Image image;
                        // An empty Data column stands for a missing icon; Empty is shown in its
                        // slot, and no entry is written to Icons.
                        if (data == string.Empty)
                            image = Empty;
                        else
                        {
                            // The MemoryStream is not disposed, because an image made by
                            // Image.FromStream needs its stream for as long as the image lives.
                            image = System.Drawing.Image.FromStream(
                                new System.IO.MemoryStream(System.Convert.FromBase64String(data)));
                            Icons[id] = image;
                        }

                        // Ids are read in ascending order, so an id below the current count
                        // overwrites an existing slot, and a larger id extends the list.
                        if (id < ImageList.Images.Count)
                            ImageList.Images[id] = image;
                        else
                        {
                            while (id > ImageList.Images.Count)
                                ImageList.Images.Add(Empty);
                            ImageList.Images.Add(image);
                        }
                    }
                }
                finally
                {
                    CloseReader(reader);
                }
            }
            catch
            {
            }
        }

        protected string GetSelectIcons()
        {
            return "SELECT [Id], [Data] FROM Icons ORDER BY [Id]";
        }

        /// <summary>
        /// Delete-then-insert leaves exactly one row for the id. A null image is stored as an empty
        /// Data value, which LoadIcons later shows as Empty.
        /// </summary>
        public void SaveIcon(int IconId, System.Drawing.Image Image)
        {
            var c = NewCommand(GetDeleteIcon(IconId), null);
            c.ExecuteNonQuery();
            c.CommandText = GetInsertIcon(IconId, Image);
            c.ExecuteNonQuery();
        }

        protected string GetDeleteIcon(int IconId)
        {
            return string.Format("DELETE FROM Icons WHERE Id = {0}", IconId);
        }

        /// <summary>
        /// The image is encoded as PNG and then Base64; Base64 text never contains a single quote,
        /// so the value goes into the literal without SqlText.
        /// </summary>
        protected string GetInsertIcon(int IconId, System.Drawing.Image Image)
        {
            string data;
            if (Image == null)
                data = string.Empty;
            else
            {
                var ms = new System.IO.MemoryStream();
                Image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                data = System.Convert.ToBase64String(ms.ToArray());
            }
            return string.Format("INSERT INTO Icons([Id], [Data]) VALUES({0}, '{1}')", IconId, data);
        }

        /// <summary>
        /// The language id is an int appended as text; LoadObjectLanguages reads ObjectId, Caption
        /// and Description by ordinal in that order.
        /// </summary>
        protected string GetSelectObjectLanguages(int LanguageId)
        {
            return "SELECT ObjectId, [Caption], [Description] FROM ObjectLanguages WHERE LanguageId = " + 
                LanguageId.ToString();
        }

        protected static string GetDeleteObjectLanguages(int ObjectId, int LanguageId)
        {
            return string.Format("DELETE FROM ObjectLanguages WHERE ObjectId = {0} AND LanguageId = {1}",
                ObjectId, LanguageId);
        }
        protected static string GetInsertObjectLanguages(int ObjectId, int LanguageId, string Caption,
            string Description)
        {
            return string.Format("INSERT INTO ObjectLanguages(ObjectId, LanguageId, [Caption], " + 
                "[Description]) VALUES({0}, {1}, '{2}', '{3}')", ObjectId, LanguageId, SqlText(Caption),
                SqlText(Description));
        }

        /// <summary>
        /// Caption cache keyed by object id, filled by LoadObjectLanguages and read by
        /// GetObjectCaption during the loads above.
        /// </summary>
        private System.Collections.Generic.SortedList<int, string> objectCaptions = 
            new System.Collections.Generic.SortedList<int, string>();

        /// <summary>
        /// Description cache keyed by object id, filled alongside objectCaptions and read by
        /// GetObjectDescription.
        /// </summary>
        private System.Collections.Generic.SortedList<int, string> objectDescriptions = 
            new System.Collections.Generic.SortedList<int, string>();

        /// <summary>
        /// Возвращает заголовок объекта либо Default, если заголовок не задан.
        /// </summary>
        /// <param name="ObjectId">Id объекта</param>
        /// <param name="Default">Строка, которая возвращается в случае, если заголовок для объекта не задан.</param>
        public string GetObjectCaption(int ObjectId, string Default)
        {
            string result;
            if (objectCaptions.TryGetValue(ObjectId, out result))
                return result;
            else
                return Default;
        }

        /// <summary>
        /// Works like GetObjectCaption, but looks in the description cache; a missing id returns
        /// Default.
        /// </summary>
        public string GetObjectDescription(int ObjectId, string Default)
        {
            string result;
            if (objectDescriptions.TryGetValue(ObjectId, out result))
                return result;
            else
                return Default;
        }

        /// <summary>
        /// Loads the current language and skips empty strings, so an object without a translation
        /// falls back to the text stored in its own table.
        /// </summary>
        public void LoadObjectLanguages()
        {
            LoadObjectLanguages(CurrentLanguageId, objectCaptions, objectDescriptions, false);
        }

        /// <summary>
        /// Returns the live cache rather than a copy, so changes made through it affect later
        /// GetObjectCaption results.
        /// </summary>
        public System.Collections.Generic.SortedList<int, string> ObjectCaptions { get { return objectCaptions; } }

        public System.Collections.Generic.SortedList<int, string> ObjectDescriptions
        {
            get { return objectDescriptions; }
        }

        /// <summary>
        /// Clears both lists first, then fills them from ObjectLanguages for LanguageId; any error
        /// is swallowed and leaves the lists empty or partly filled. With emptyStrings false, a row
        /// (7, "", "Pump") sets only Descriptions[7] = "Pump". The indexer assignment lets the last
        /// row for a duplicated id win.
        /// </summary>
        public void LoadObjectLanguages(
            int LanguageId,
            System.Collections.Generic.SortedList<int, string> Captions,
            System.Collections.Generic.SortedList<int, string> Descriptions,
            bool emptyStrings)
        {
            Captions.Clear();
            Descriptions.Clear();
            try
            {
                System.Data.Common.DbDataReader reader = NewCommand(GetSelectObjectLanguages(LanguageId), null).ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string caption = reader.GetString(1);
                        string description = reader.GetString(2);
                        if (emptyStrings || (caption != string.Empty))
                            Captions[id] = caption;
                        if (emptyStrings || (description != string.Empty))
                            Descriptions[id] = description;
                    }
                }
                finally
                {
                    CloseReader(reader);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Plain in-memory record of an Objects row; LoadObjects links Parent after every row has
        /// been read.
        /// </summary>
        public class Object
        {
            public Object(int Id, string Caption, int TypeId, int ParentId, string Name, string Description)
            {
                id = Id;
                caption = Caption;
                typeId = TypeId;
                parentId = ParentId;
                name = Name;
                description = Description;
            }

            private int id;

            public int Id { get { return id; } }

            private string caption;

            public string Caption { get { return caption; } set { caption = value; } }

            private int typeId;

            public int TypeId { get { return typeId; } }

            private int parentId;

            public int ParentId { get { return parentId; } }

            private Object parent;

            public Object Parent { get { return parent; } set { parent = value; } }

            private string name;

            public string Name { get { return name; } }

            /// <summary>
            /// Builds a dotted path by walking up the parents: a root named A with a child B gives
            /// "A.B". A non-zero ParentId with no linked parent yields "???.B".
            /// </summary>
            public string FullName
            {
                get
                {
                    if (ParentId == 0)
                        return name;
                    else
                    {
                        if (parent != null)
                            return parent.FullName + "." + name;
                        else
                            return "???." + name;
                    }
                }
            }

            private string description;

            public string Description
            {
                get { return description; }
                set { description = value; }
            }
        }

        /// <summary>
        /// Sorts by TypeId first, then by FullName using the culture-sensitive string.CompareTo.
        /// </summary>
        private static int ObjectCompare(Object X, Object Y)
        {
            int result = X.TypeId.CompareTo(Y.TypeId);
            if (result == 0)
                result = X.FullName.CompareTo(Y.FullName);
            return result;
        }

        /// <summary>
        /// Reads every row, then links parents in a second pass, so a child may appear before its
        /// parent in the result set, and finally sorts. The query runs before Objects.Clear, so a
        /// failing query leaves the list as it was. There is no Exception event here, and a
        /// duplicate Id throws from SortedList.Add.
        /// </summary>
        public void LoadObjects(System.Collections.Generic.List<Object> Objects)
        {
            var reader = NewCommand(GetSelectObjects(), null).ExecuteReader();
            var objectsById = new System.Collections.Generic.SortedList<int, Object>();
            Objects.Clear();
            Object item;
            try
            {
                while (reader.Read())
                {
                    item = new Object(reader.GetInt32(0), reader.GetString(1), reader.GetInt32(2),
                        reader.GetInt32(3), reader.GetString(4), reader.GetString(5));
                    Objects.Add(item);
                    objectsById.Add(item.Id, item);
                }
            }
            finally
            {
                CloseReader(reader);
            }

            foreach (Object obj in Objects)
            {
                if ((obj.ParentId != 0) && objectsById.TryGetValue(obj.ParentId, out item))
                    obj.Parent = item;
            }

            // Sorting comes after linking because ObjectCompare uses FullName, which depends on
            // Parent being set.
            Objects.Sort(new System.Comparison<Object>(ObjectCompare));
        }

        private string GetSelectObjects()
        {
            return "SELECT Id, Caption, TypeId, ParentId, Name, Description FROM Objects";
        }

        /// <summary>
        /// Decoded icons keyed by id, filled by LoadIcons; that method only adds or replaces
        /// entries and never clears this list.
        /// </summary>
        public System.Collections.Generic.SortedList<int, System.Drawing.Image> Icons =
            new System.Collections.Generic.SortedList<int, System.Drawing.Image>();

        #endregion
    }

}
