/*
 * Carries the dragged business objects together with their drag name and the target control.
 */
namespace Quaretix.InShop.Designer.View
{
    using System.Windows.Forms;
    using Quaretix.InShop.BusinessLayer;

    public class DragData
    {
        public BaseBusinessObject[] Data { get; set; }

        public string DragName { get; set; }

        public Control Target { get; set; }
    }
}
