/*
 * Stores each business type as one XML file in a data folder and keeps the loaded lists cached per
 * type. GetTable loads a list on first use or on reload, creates an empty list when no file
 * exists, and gives every BaseBusinessObject a reference back to this engine. SaveTable writes the
 * cached list back to its file. Callers change the returned list in place and then save it.
 */
namespace Quaretix.InShop.DatabaseLayer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using Quaretix.InShop.BusinessLayer;

    public class DBEngine
    {
        // The time that means "never on the server".
        public static readonly DateTime DATETIME_NULL_VALUE = new DateTime(1900, 1, 1);

        private readonly Dictionary<Type, IList> tables = new Dictionary<Type, IList>();
        private readonly string dataFolder;

        public DBEngine(string dataFolder)
        {
            this.dataFolder = dataFolder;
        }

        public static Type GetTableType(string table)
        {
            // Resolves a name in the business layer's namespace and assembly, so "Level" gives the
            // Level class; an unknown name throws, since throwOnError is true.
            return typeof(BaseBusinessObject).Assembly.GetType(typeof(BaseBusinessObject).Namespace + "." + table, true);
        }

        public IList GetTable(Type type, bool reload)
        {
            IList table;
            if (reload || !tables.TryGetValue(type, out table))
            {
                Type listType = typeof(List<>).MakeGenericType(type);
                string file = GetFileName(type);
                if (File.Exists(file))
                {
                    using (Stream stream = File.OpenRead(file)) table = (IList)new XmlSerializer(listType).Deserialize(stream);
                }
                else
                    table = (IList)Activator.CreateInstance(listType);
                // Loaded objects need the engine again because Engine is not serialized.
                foreach (object item in table)
                {
                    if (item is BaseBusinessObject) ((BaseBusinessObject)item).Engine = this;
                }
                // A reload replaces the cached list, so any list fetched earlier no longer belongs
                // to the cache.
                tables[type] = table;
            }
            return table;
        }

        public void SaveTable(Type type)
        {
            IList table = GetTable(type, false);
            // The data folder is created on first save if missing.
            Directory.CreateDirectory(dataFolder);
            using (Stream stream = File.Create(GetFileName(type)))
            {
                new XmlSerializer(table.GetType()).Serialize(stream, table);
            }
        }

        private string GetFileName(Type type)
        {
            // Level, for instance, is stored as Level.xml in the data folder.
            return Path.Combine(dataFolder, type.Name + ".xml");
        }
    }
}
