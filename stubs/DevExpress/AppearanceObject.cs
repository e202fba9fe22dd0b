// Stand-in for DevExpress.Utils.AppearanceObject of the DevExpress UI library, which is not
// available here: only the three colours that 012 AppearanceManager/Cl_AppearanceManager.cs sets.
using System.Drawing;

namespace DevExpress.Utils
{
    public class AppearanceObject
    {
        public Color BackColor { get; set; }

        public Color BackColor2 { get; set; }

        public Color ForeColor { get; set; }
    }
}
