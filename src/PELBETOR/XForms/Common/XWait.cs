using System.Linq;
using System.Windows.Forms;

namespace PELBETOR.XForms.Common
{
    /// <summary>Form chờ xử lý.</summary>
    public class XWait : Form
    {
        /// <summary>Closes the wait form when one is open.</summary>
        public static void nowait()
        {
            foreach (XWait frm in Application.OpenForms.OfType<XWait>().ToList())
                frm.Close();
        }
    }
}
