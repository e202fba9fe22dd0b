/*
 * A user entry that can be dragged. It holds the user id, which is read-only after construction,
 * and a settable RuId. Moving the mouse with the left button pressed starts a move drag whose data
 * is this control under the "control" format. While the drag runs, the feedback handler switches
 * the cursor to SizeAll when a move is allowed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using telsaVan.Utilities;

namespace telsaVan
{	
	public partial class UC_ReportUser : UserControl
	{
        private int vrcUserId;
        private int vrcRuId;

        public UC_ReportUser(int vrpUsId, string vrpUserName, int vrpRuId)
        {
            InitializeComponent();

            lblName.Content = vrpUserName;
            vrcUserId = vrpUsId;
            vrcRuId = vrpRuId;
        }

        public int ReportUserId
        {
            get
            {
                return vrcUserId;
            }

        }

        public int RuId
        {
            get
            { return vrcRuId; }

            // Unlike ReportUserId, this value can be changed after construction.
            set
            { vrcRuId = value; }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DoDragDrop blocks until the drop ends. The drop target receives the control
                // instance itself, not a copy of its values.
                DragDrop.DoDragDrop(this,
                    new DataObject("control", this),
                    DragDropEffects.Move);
            }
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);
            if (e.Effects.HasFlag(DragDropEffects.Move))
            {
                Mouse.SetCursor(Cursors.SizeAll);
            }
            // Feedback is marked handled for every effect, including the ones where the cursor is
            // not changed.
            e.Handled = true;
        }
    }
}
