using System.Drawing;
using System.Windows.Forms;

namespace MiteNia
{
    /// <summary>
    /// TabControl for the wizards: the buttons choose the page, so at run time the pages fill the
    /// whole control and cover the tab strip; the designer still shows the tabs.
    /// </summary>
    public class WizardPages : TabControl
    {
        public override Rectangle DisplayRectangle
        {
            get { return DesignMode ? base.DisplayRectangle : new Rectangle(0, 0, Width, Height); }
        }
    }
}
