using System;
using System.Windows.Forms;

namespace PELBETOR.XForms.Common
{
    /// <summary>Nút được chọn sẵn của hộp câu hỏi.</summary>
    public enum QuesFocus { BtnDongY, BtnHuy }

    public static class XMsgBox
    {
        public static void Error(string text, Exception ex) => Error(text + Environment.NewLine + ex.Message);

        public static void Error(string text) => MessageBox.Show(text, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);

        public static void Warn(string text, IWin32Window owner = null) => MessageBox.Show(owner, text, "Cảnh báo", MessageBoxButtons.OK, MessageBoxIcon.Warning);

        /// <summary>Yes/No; true for Yes.</summary>
        public static bool Ques(string text, QuesFocus focus, IWin32Window owner = null) =>
            MessageBox.Show(owner, text, "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                focus == QuesFocus.BtnHuy ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1) == DialogResult.Yes;
    }
}
