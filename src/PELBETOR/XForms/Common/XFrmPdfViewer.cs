using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraPdfViewer;

namespace PELBETOR.XForms.Common
{
    public class XFrmPdfViewer : Form
    {
        public XFrmPdfViewer(byte[] pdf)
        {
            Text = "Xem tài liệu";
            Width = 660;
            Height = 800;
            var viewer = new PdfViewer { Dock = DockStyle.Fill };
            viewer.LoadDocument(new MemoryStream(pdf));
            Controls.Add(viewer);
        }

        /// <summary>Runs the action on the form's UI thread.</summary>
        public void SetInvokeAction(Action action)
        {
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }
    }
}
