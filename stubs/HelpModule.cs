// Stand-in for the hosting program's help module; the help viewer itself is the host's.
namespace Quaretix.InShop.Designer.Stubs
{
    using System;
    using System.Windows.Forms;

    public class HelpModule
    {
        public static readonly Guid Id = new Guid("{88f9b369-720f-4483-ab45-06c92c4941aa}");

        public void ShowHelp(string topic)
        {
            MessageBox.Show("Nápověda: " + topic, "Nápověda");
        }
    }
}
