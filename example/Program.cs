/*
 * Builds and runs a sample window with two codebook grids, one over Level items above and one over
 * Property items below, in a horizontal split. Main creates the infrastructure over the data
 * folder next to the executable and then the form. CreateForm registers the lower codebook as a
 * module and lists its id among the upper codebook's dependent modules. Infrastructure is assigned
 * to each codebook only after CreateCodebook has set its grid definition and sync structure,
 * because that setter loads settings, quick filters and rows at once.
 */
namespace Quaretix.InShop.Designer.Example
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.DatabaseLayer;
    using Quaretix.InShop.Designer.Codebooks;
    using Quaretix.InShop.Designer.Filters;
    using Quaretix.InShop.Designer.GUI.Components;
    using Quaretix.InShop.Designer.Modules;
    using Quaretix.InShop.Designer.Stubs;
    using Quaretix.InShop.LMWrapper;
    using Melmetec.Quaretix.InShop.GlobalIntegration.Common.Dtos;

    public static class Program
    {
        /// <summary>
        /// Fixed id under which the Property codebook is registered, so the Level codebook can name
        /// it in DependentModules.
        /// </summary>
        public static readonly Guid PropertiesModuleId = new Guid("{5B0D7C11-2F4E-4C59-9E0A-6A3C1D2B7E01}");

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(CreateForm(CreateInfrastructure(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"))));
        }

        public static DesignerInfrastructure CreateInfrastructure(string dataFolder)
        {
            // One engine over dataFolder is shared by the business core, the filter manager and
            // the import and exchange modules, so they all work on the same cached tables.
            DBEngine engine = new DBEngine(dataFolder);
            ModuleManager modules = new ModuleManager();
            DesignerInfrastructure infrastructure = new DesignerInfrastructure(new BusinessCore(engine) { UserSession = Environment.UserName }, new LanguageManager(), modules, new FilterManager(engine));
            modules.RegisterModule(ImportModule.Id, "Import", new ImportModule(engine));
            // The exchange module also gets a second engine over the "server" subfolder, whose
            // table cache is separate from the main one.
            modules.RegisterModule(Guid.NewGuid(), "Exchange", new ExchangeModule(engine, new DBEngine(Path.Combine(dataFolder, "server"))));
            modules.RegisterModule(HelpModule.Id, "Help", new HelpModule());
            return infrastructure;
        }

        public static Form CreateForm(DesignerInfrastructure infrastructure)
        {
            BaseCodebook levels = CreateCodebook(typeof(Level));
            BaseCodebook properties = CreateCodebook(typeof(Property));
            levels.DependentModules = new[] { PropertiesModuleId };
            infrastructure.ModuleManager.RegisterModule(PropertiesModuleId, "Properties", properties);
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(levels);
            split.Panel2.Controls.Add(properties);
            Form form = new Form { Text = "Číselníky", Width = 1100, Height = 760 };
            form.Controls.Add(split);
            split.SplitterDistance = split.Height / 2;
            levels.Infrastructure = infrastructure;
            properties.Infrastructure = infrastructure;
            return form;
        }

        private static BaseCodebook CreateCodebook(Type kind)
        {
            // The type name serves as control name, sync type and drag name; the control name is
            // also the key of the codebook's stored settings, and the sync type is turned back
            // into the business type by DBEngine.GetTableType.
            BaseCodebook codebook = new BaseCodebook { Name = kind.Name, Dock = DockStyle.Fill, SyncStructure = new SyncStructure { SyncType = kind.Name } };
            // Name and Active are string and bool on both Level and Property, so they become a
            // text column and a check box column; UID is kept out of mass replace.
            codebook.DataGrid.GridDefinition = new GridDefinition(kind, new ColumnDefinition("Name", "Název"), new ColumnDefinition("Active", "Aktivní"), new ColumnDefinition("UID", "UID") { MassReplaceDisabled = true });
            // For Level this is the file named "Level", without an extension, in the import folder
            // under the executable's folder.
            codebook.ImportFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "import", kind.Name);
            codebook.HelpTopic = "Codebook." + kind.Name;
            codebook.DragAndDropEnabled = true;
            codebook.DragName = kind.Name;
            codebook.ActiveFilterColor = System.Drawing.Color.LightYellow;
            return codebook;
        }
    }
}
