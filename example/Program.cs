// A host screen of the hospital program, calling XtraRPT: one button for each way of printing.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using PELBETOR.Adapter.CommonHis;
using PELBETOR.ClsPostgres;
using PELBETOR.Entity;
using XtraRPT;

static class Program
{
    const string Name = "ToaThuoc", DienGiai = "Toa thuốc";
    static readonly TextBox txtTaiKhoan = new TextBox { Text = "bacsi", Width = 150 };

    /// <summary>The default design: the patient's name and age, a barcode, one line a drug, the signature marker.</summary>
    static XtraReport Default()
    {
        var report = new XtraReport();
        report.Parameters.Add(new Parameter { Name = "hoten" });
        report.Parameters.Add(new Parameter { Name = "tuoi" });
        report.Bands[BandKind.ReportHeader].Controls.Add(new XRLabel { Name = "lblBenhNhan", Text = "Bệnh nhân: [hoten], [tuoi] tuổi", WidthF = 400 });
        report.Bands[BandKind.Detail].Controls.Add(new XRBarCode { Name = "mavach", LocationF = new PointF(400, 0) });
        report.Bands[BandKind.Detail].Controls.Add(new XRLabel { Name = "lblThuoc", Text = "[thuoc]: [soluong] viên", LocationF = new PointF(0, 25), WidthF = 300 });
        report.Bands[BandKind.ReportHeader].Controls.Add(new XRLabel { Name = "lblKy", Text = "<<SIGN>>", LocationF = new PointF(400, 0), WidthF = 120 });
        return report;
    }

    /// <summary>Parameters and data for the next report.</summary>
    static void Prepare()
    {
        Xtra.SetNew();
        Xtra.SetPara("hoten", "Nguyễn Văn An");
        Xtra.SetPara("tuoi", 45);
        var table = new DataTable();
        table.Columns.Add("thuoc");
        table.Columns.Add("soluong", typeof(int));
        table.Rows.Add("Paracetamol 500mg", 10);
        table.Rows.Add("Amoxicillin 500mg", 14);
        Xtra.SetDataSource(table);
    }

    [STAThread]
    static void Main()
    {
        CmdPgSQL.ConnectionString = Environment.GetEnvironmentVariable("XTRARPT_DB") ?? "Host=127.0.0.1;Username=postgres;Password=postgres;Database=xtrarpt";
        LoginHis.taikhoanlv = txtTaiKhoan.Text;
        var form = new Form { Text = "Khám bệnh", Width = 420, Height = 520 };
        var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
        form.Controls.Add(panel);
        panel.Controls.Add(new Label { Text = "Tài khoản (admin: thiết kế):", AutoSize = true });
        panel.Controls.Add(txtTaiKhoan);
        void AddButton(string text, Action action)
        {
            var button = new Button { Text = text, Width = 380 };
            button.Click += (s, e) => { LoginHis.taikhoanlv = txtTaiKhoan.Text; Prepare(); action(); };
            panel.Controls.Add(button);
        }
        AddButton("In (mã vạch)", () => Xtra.Print(Name, null, "BN000123", form));
        AddButton("In có hộp chọn máy in", () => Xtra.PrintDia(Name, null));
        AddButton("Xem trước", () => Xtra.PrintPreviewWithDefault(Name, DienGiai, null, txtTaiKhoan.Text, form, Default()));
        AddButton("In với trang in mặc định / thiết kế", () => Xtra.PrintWithDefault(Name, DienGiai, txtTaiKhoan.Text, null, Default(), form));
        AddButton("Chọn máy in, trang in mặc định", () => Xtra.PrintDiaWithDefault(Name, DienGiai, txtTaiKhoan.Text, null, Default(), form));
        AddButton("Xuất PDF (TT000123.pdf)", () => Xtra.PrintWithDefaultToPdf(Name, DienGiai, txtTaiKhoan.Text, null, Default(), "TT000123", form));
        AddButton("Ký số (cks.url)", () => Xtra.PrintWithDefault(Name, DienGiai, txtTaiKhoan.Text, null, Default(), 1, ""));
        AddButton("Mã nhân viên của tài khoản", () => MessageBox.Show(form, "Mã nhân viên: " + Xtra.GetManvByTaikhoanlv(txtTaiKhoan.Text)));
        AddButton("Ký hồ sơ bệnh án điện tử (emr.url)", () => Xtra.PrintWithDefault(Name, DienGiai, txtTaiKhoan.Text, "TOATHUOC", Default(), form,
            new HOSO { MaBenhNhan = "BN000123", MaVaoVien = "VV000456", MaKhoa = "NOI" }));
        Application.Run(form);
    }
}
