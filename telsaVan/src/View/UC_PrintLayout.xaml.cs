/*
 * Shows a print layout by name and acts as a drag source. Moving the mouse with the left button
 * held starts a move drag whose data, stored under the format "control", is the control itself. A
 * drop target can then read LayoutId and PuId from it and set PuId.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using telsaVan.Entity;

namespace telsaVan.View
{
    /// <summary>
    /// Interaction logic for UC_PrintLayout.xaml
    /// </summary>
    public partial class UC_PrintLayout
    {
        private int vrcPuId;
        private int vrcLayoutId;

        public UC_PrintLayout(ClE_PrintLayout vrpLayout)
        {
            InitializeComponent();
            lblName.Content = vrpLayout.Name;
            // A PrintUserId of zero leaves the field at its default of zero.
            if (vrpLayout.PrintUserId != 0)
            {
                vrcPuId = vrpLayout.PrintUserId;
            }
            vrcLayoutId = vrpLayout.Id;
        }

        public int LayoutId
        {
            get { return vrcLayoutId; }
        }

        public int PuId
        {
            get { return vrcPuId; }
            set { vrcPuId = value; }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragDrop.DoDragDrop(this, new DataObject("control", this), DragDropEffects.Move);
            }
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);
            // The SizeAll cursor is set only while a move is allowed, and marking the event
            // handled stops it routing further.
            if (e.Effects.HasFlag(DragDropEffects.Move))
            {
                Mouse.SetCursor(Cursors.SizeAll);
            }
            e.Handled = true;
        }
    }
}
