using System.Windows.Forms;
using DevExpress.XtraReports.UI;
using XtraRPT;
using XtraRPT.Forms;

namespace PELBETOR.CtrlDev
{
    public static class ClsXtraReport
    {
        /// <summary>Asks for the printer and copies, then prints; false when cancelled.</summary>
        public static bool PrintDiaCustom(XtraReport objRpt, Form parentControl)
        {
            using (var ctrlPrintDia = new FrmPrintDia())
            {
                ctrlPrintDia.ShowDialog(parentControl);
                return ctrlPrintDia.bDongY && Xtra.Print(objRpt, ctrlPrintDia.sPrinter, ctrlPrintDia.iTrangIn);
            }
        }
    }
}
