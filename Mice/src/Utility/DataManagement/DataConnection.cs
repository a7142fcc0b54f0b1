/*
 * Describes named database connections, converts them to and from a semicolon-delimited text form,
 * and keeps a named set of them with a current selection. DataConnection picks its ConnectionType
 * from whether Host is blank, builds a matching ConnectString, and hands out a DataManager of the
 * fitting kind. DataConnectionManager adds a default entry when the bundled .sqlite file exists.
 * It serializes every other entry plus the selection into one string and can rebuild itself from
 * that string. The two TypeConverter classes let TypeDescriptor-based code convert both types to
 * and from string through their implicit operators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms.Design;

namespace Mice.Utility.DataManagement
{
    /// <summary>
    /// Lets TypeDescriptor-based code such as a PropertyGrid edit a DataConnection as text. String
    /// input goes through the parsing constructor and output goes through ToString, so both must
    /// keep the "Name;Host;Database;" form.
    /// </summary>
    class DataConnectionConverter : TypeConverter
    {
        /// <summary>
        /// Overrides the CanConvertFrom method of TypeConverter.
        /// The ITypeDescriptorContext interface provides the context for the
        /// conversion. Typically, this interface is used at design time to 
        /// provide information about the design-time container.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context,
            Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Overrides the ConvertFrom method of TypeConverter.  
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context,
           System.Globalization.CultureInfo culture, object value)
        {
            if (value is string stringObject)
            {
                return new DataConnection(stringObject);
            }

            return base.ConvertFrom(context, culture, value);

        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // The cast goes through the implicit string operator, so a null value converts to
                // null instead of throwing.
                return (string)(DataConnection)value;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Holds one connection's identity and its derived connect string. Every constructor and
    /// CopyValues ends with UpdateConnectString, so ConnectString follows Name, Host, Database and
    /// ConnectionType. The setters are internal, so code outside the assembly changes values only
    /// through CopyValues.
    /// </summary>
    [ TypeConverter(typeof(DataConnectionConverter))]
    class DataConnection : ICloneable
    {
        public string Name { get; internal set; }

        public string Host { get; internal set; }

        public string Database { get; internal set; }

        public string ConnectString { get; internal set; }

        public ConnectionEnum ConnectionType { get; internal set; }

        public enum ConnectionEnum
        {
            MIQA,
            MICE
        }

        /// <summary>
        /// The empty connection defaults to MIQA even though Host is blank; the other constructors
        /// would pick MICE for a blank host.
        /// </summary>
        public DataConnection()
        {
            Name = "";
            Host = "";
            Database = "";
            ConnectionType = ConnectionEnum.MIQA;

            UpdateConnectString();
        }

        /// <summary>
        /// Round-trips through ToString and the string constructor, so the copy's type is
        /// recomputed from Host. For example, a default-constructed instance (MIQA, blank host)
        /// clones as MICE.
        /// </summary>
        public object Clone()
        {
            return new DataConnection(this.ToString());
        }

        public DataConnection(string name, string host, string database)
        {
            // ';' and '|' are removed from Name because the manager uses them as field and
            // selection delimiters in its serialized form. For example, " Lab;DB|1 " becomes
            // "LabDB1".
            Name = name.Replace(";", "");
            Name = Name.Replace("|", "");
            Name = Name.Trim();
            Host = host;
            Database = database;
            // A blank or whitespace-only host selects MICE; any other host selects MIQA.
            ConnectionType = host.Trim().Length == 0 ? ConnectionEnum.MICE : ConnectionEnum.MIQA;

            UpdateConnectString();
        }

        /// <summary>
        /// Copies the fields into this existing instance, so references held elsewhere see the
        /// change. The manager's dictionary key is not touched; UpdateDictionary re-keys from the
        /// current names.
        /// </summary>
        public void CopyValues(DataConnection connection)
        {
            Name = connection.Name;
            Host = connection.Host;
            Database = connection.Database;
            ConnectionType = connection.ConnectionType;

            UpdateConnectString();
        }

        /// <summary>
        /// MIQA builds a server-style string with integrated security and a 2-second timeout. MICE
        /// uses Database as a Data Source file path with Version 3.
        /// </summary>
        void UpdateConnectString()
        {
            if (ConnectionType == ConnectionEnum.MIQA)
            {
                ConnectString =
                    "server=" + Host + ";database=" + Database +
                    ";Connection Timeout=2;Persist Security Info=False;Integrated Security=true;Encrypt=yes;TrustServerCertificate=true";
            }

            if (ConnectionType == ConnectionEnum.MICE)
            {
                ConnectString = "Data Source = " + Database + "; Version = 3;";
            }
        }

        /// <summary>
        /// Produces "Name;Host;Database;" with a trailing ';', for example "Demo;;demo.sqlite;".
        /// The manager concatenates these strings directly and relies on that ';' to separate
        /// entries.
        /// </summary>
        public override string ToString()
        {
            return Name + ";" + Host + ";" + Database + ";";
        }

        /// <summary>
        /// Expects at least three ';'-separated fields; fewer make the split indexing throw. Extra
        /// fields, such as the empty one after the trailing ';', are ignored. Name is taken as is,
        /// without the delimiter stripping that the three-argument constructor does.
        /// </summary>
        public DataConnection(string str)
        {
            string[] split = str.Split(';');

            Name = split[0];
            Host = split[1];
            Database = split[2];
            ConnectionType = Host.Trim().Length == 0 ? ConnectionEnum.MICE : ConnectionEnum.MIQA;

            UpdateConnectString();
        }

        /// <summary>
        /// Null maps to null rather than throwing.
        /// </summary>
        public static implicit operator string(DataConnection value)
        {
            if (value == null) return null;
            return value.ToString();
        }

        /// <summary>
        /// Any string assigned to a DataConnection variable is parsed here, so malformed text
        /// throws at the assignment.
        /// </summary>
        public static implicit operator DataConnection(string value)
        {
            return new DataConnection(value);
        }

        /// <summary>
        /// A MICE manager has SyncCache called on it before it is returned; a MIQA manager is
        /// returned as constructed. Null comes back only for a type outside both cases.
        /// </summary>
        public DataManager GetManager()
        {
            if (ConnectionType == ConnectionEnum.MIQA)
                return new DataManagerMiqa(this);

            if (ConnectionType == ConnectionEnum.MICE)
            {
                DataManagerMice dataManager = new DataManagerMice(this);
                dataManager.SyncCache();
                return dataManager;
            }

            return null;
        }
    }

    /// <summary>
    /// Performs the same string-based conversion as DataConnectionConverter, but for the whole
    /// connection list plus its selection.
    /// </summary>
    class DataConnectionManagerConverter : TypeConverter
    {
        /// <summary>
        /// Overrides the CanConvertFrom method of TypeConverter.
        /// The ITypeDescriptorContext interface provides the context for the
        /// conversion. Typically, this interface is used at design time to 
        /// provide information about the design-time container.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context,
            Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Overrides the ConvertFrom method of TypeConverter.  
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context,
           System.Globalization.CultureInfo culture, object value)
        {
            if (value is string stringObject)
            {
                return new DataConnectionManager(stringObject);
            }

            return base.ConvertFrom(context, culture, value);

        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return (string)(DataConnectionManager)value;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Keeps connections keyed by Name. DefaultConnection is rebuilt on every construction and left
    /// out of the serialized string, so only user-added entries persist.
    /// </summary>
    [TypeConverter(typeof(DataConnectionManagerConverter))]
    class DataConnectionManager
    {
        public DataConnection SelectedConnection { get; set; }
        public DataConnection DefaultConnection { get; set; }

        public Dictionary<string, DataConnection> Connections = new Dictionary<string, DataConnection>();
        public TypeConverter.StandardValuesCollection StandardValues;

        public DataConnectionManager()
        {
            Initialize();
        }

        /// <summary>
        /// Resets the dictionary and the selection. The default entry exists only when the demo
        /// database file is found under the application folder's External\Databases path.
        /// </summary>
        void Initialize()
        {
            Connections = new Dictionary<string, DataConnection>();
            string defaultPath = Utility.IO.Folders.ApplicationFolder +
                                 @"\External\Databases\MICE Demo Examples.sqlite";
            if (System.IO.File.Exists(defaultPath))
            {
                DefaultConnection = new DataConnection("MICE Demo Examples", "", defaultPath);
                Connections.Add(DefaultConnection.Name, DefaultConnection);
            }

            SelectedConnection = null;
        }

        /// <summary>
        /// Rebuilds the dictionary keyed by each connection's current Name, which re-syncs the keys
        /// after a rename through CopyValues. Two connections sharing a name make Add throw.
        /// </summary>
        public void UpdateDictionary()
        {
            Dictionary<string, DataConnection> newDict = new Dictionary<string, DataConnection>();
            foreach (DataConnection connection in Connections.Values)
            {
                newDict.Add(connection.Name, connection);
            }

            Connections = newDict;
        }

        public bool HasConnection(string name)
        {
            return Connections.ContainsKey(name);
        }

        /// <summary>
        /// An unknown name throws, with the list of available keys in the message, instead of
        /// returning null.
        /// </summary>
        public DataConnection GetConnection(string name)
        {
            if (HasConnection(name))
            {
                return Connections[name];
            }

            throw new Exception("Can't find database '" + name +
                                "', please enter a valid name. Available connections are: " +
                                string.Join(", ", Connections.Keys));
        }

        /// <summary>
        /// Looks up the connection by name and delegates to DataConnection.GetManager, so a MICE
        /// connection has SyncCache called before it is returned.
        /// </summary>
        public DataManager GetManager(string name)
        {
            if (HasConnection(name))
            {
                return Connections[name].GetManager();
            }

            throw new Exception("Can't find database '" + name +
                                "', please enter a valid name. Available databases are: " +
                                string.Join(", ", Connections.Keys));
        }

        /// <summary>
        /// Entries are keyed by Name; adding a name already present throws from Dictionary.Add.
        /// </summary>
        public void AddConnection(DataConnection connection)
        {
            Connections.Add(connection.Name, connection);
        }

        /// <summary>
        /// The default connection is never removed; after a removal nothing is selected.
        /// </summary>
        public void DeleteSelectedConnection()
        {
            if (!IsDefaultConnection)
            {
                Connections.Remove(SelectedConnection.Name);
                SelectedConnection = null;
            }
        }

        bool IsDefaultConnection => SelectedConnection != null && SelectedConnection == DefaultConnection;

        /// <summary>
        /// Each non-default entry adds "Name;Host;Database;", the final ';' is dropped, and the
        /// selected name follows a '|'. With A(h, d) and B("", f), and B selected, the result is
        /// "A;h;d;B;;f|B".
        /// </summary>
        public override string ToString()
        {
            string retVal = "";

            foreach (KeyValuePair<string, DataConnection> kvp in Connections)
            {
                if (kvp.Value != DefaultConnection)
                    retVal += kvp.Value.ToString();
            }

            if (retVal.EndsWith(";")) retVal = retVal.Substring(0, retVal.Length - 1);

            if (SelectedConnection != null)
                retVal += "|" + SelectedConnection.Name;

            return retVal;
        }

        /// <summary>
        /// The name must be a key; an unknown name throws KeyNotFoundException.
        /// </summary>
        public void SetSelectedConnectionByName(string name)
        {
            SelectedConnection = Connections[name];
        }

        /// <summary>
        /// Parses the ToString form on top of Initialize, so the default entry comes back even
        /// though it is not in the string. "A;h;d;B;;f|B" splits at '|' into the list and "B", then
        /// into six fields that are read three at a time.
        /// </summary>
        public DataConnectionManager(string str)
        {
            Initialize();

            str = str.Trim();
            if (str.Length > 0)
            {
                SelectedConnection = null;

                string[] selectedParse = str.Split('|');
                string[] connectionParse = selectedParse[0].Split(';');

                // The loop stops once a full triple no longer remains, so a trailing partial
                // triple is ignored.
                for (int i = 0; i + 2 < connectionParse.Length; i += 3)
                {
                    // Names already present, including the default, keep their existing entry.
                    if (!Connections.ContainsKey(connectionParse[i]))
                        Connections.Add(connectionParse[i],
                            new DataConnection(connectionParse[i], connectionParse[i + 1],
                                connectionParse[i + 2]));
                }

                // A selection is restored only when exactly one '|' is present and the name
                // exists; otherwise SelectedConnection stays null.
                if ((selectedParse.Length == 2) && Connections.ContainsKey(selectedParse[1]))
                    SelectedConnection = Connections[selectedParse[1]];
            }
        }

        public static implicit operator string(DataConnectionManager value)
        {
            if (value == null) return null;
            return value.ToString();
        }

        public static implicit operator DataConnectionManager(string value)
        {
            return new DataConnectionManager(value);
        }
    }
}
