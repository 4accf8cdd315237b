// Stand-in for the hosting program's import module, which is not part of the codebook control.
namespace Quaretix.InShop.Designer.Stubs
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Linq;
    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.DatabaseLayer;

    public class ImportModule
    {
        public static readonly Guid Id = new Guid("{7A95AC5A-FF04-47c9-87EE-EC47F435BBCF}");

        private readonly DBEngine engine;

        public ImportModule(DBEngine engine)
        {
            this.engine = engine;
        }

        // A header row of property names, then an item a row, separated by ';'.
        public void ImportCSVData(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName + ".csv").Where(line => line.Trim().Length > 0).ToArray();
            string[] header = lines[0].Split(';');
            Type type = DBEngine.GetTableType(Path.GetFileName(fileName));
            Store(lines.Skip(1).Select(line =>
            {
                BaseBusinessObject item = (BaseBusinessObject)Activator.CreateInstance(type);
                string[] values = line.Split(';');
                for (int i = 0; i < header.Length; i++) item.SetValue(header[i], values[i]);
                return item;
            }).ToList());
        }

        public void ImportXmlData(string fileName)
        {
            Store(new DBEngine(Path.GetDirectoryName(fileName)).GetTable(DBEngine.GetTableType(Path.GetFileName(fileName)), true));
        }

        private void Store(IList items)
        {
            foreach (BaseBusinessObject item in items)
            {
                item.Engine = engine;
                item.Save();
            }
        }
    }
}
