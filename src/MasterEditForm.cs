/*
 * A dialog that shows one business object in a PropertyGrid with OK and Storno buttons. OK saves
 * the object and then raises ObjectUpdatedEvent with it, and the DialogResult set on each button
 * closes a modal showing.
 */
namespace Quaretix.InShop.Designer.GUI.EditorForms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Quaretix.InShop.BusinessLayer;

    public class MasterEditForm : Form
    {
        private readonly BaseBusinessObject item;

        public event Action<BaseBusinessObject> ObjectUpdatedEvent;

        public MasterEditForm(BaseBusinessObject item)
        {
            this.item = item;
            Text = "Úprava záznamu";
            ClientSize = new Size(420, 360);
            StartPosition = FormStartPosition.CenterParent;
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Storno", DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 38 };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOK });
            // The grid edits the object's properties directly, so Storno only skips the save and
            // the event. The grid is added before the button panel so that the bottom panel is
            // docked first and the grid fills what is left.
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = item, ToolbarVisible = false });
            Controls.Add(buttons);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            item.Save();
            if (ObjectUpdatedEvent != null) ObjectUpdatedEvent(item);
        }
    }
}
