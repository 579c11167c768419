/*
 * Tests EmrFileProcessingService and the EMR branch of Xtra.PrintWithDefault against the in-memory
 * EMR server under stubs. A new server starts on a free loopback port for each test and is closed
 * in Dispose, so no records carry over. The service calls send or cancel one record, keyed by doc
 * type and file name, and the tests decode the base64 file the server hands back.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PELBETOR.Entity;
using Xunit;
using XtraRPT;
using static Helpers;

public class EmrTests : IDisposable
{
    readonly HttpListener server;
    readonly string url;

    public EmrTests()
    {
        // Port 0 makes the OS pick a free port; it is released so that HttpListener can bind to
        // it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // The account must match Request's default username and password.
        server = EmrServer.Program.Start(port, "emr", "emr123");
        url = "http://127.0.0.1:" + port;
    }

    /// <summary>
    /// Closing the listener ends the server's background loop, which runs only while it is
    /// listening.
    /// </summary>
    public void Dispose() => server.Close();

    /// <summary>
    /// Every request carries the same key, BENHAN/BENHAN_VV01.pdf, so repeated sends hit the same
    /// server record.
    /// </summary>
    static EmrFileProcessingService.FileProcessingRequest Request(string content, string password = "emr123") => new EmrFileProcessingService.FileProcessingRequest
    {
        Username = "emr",
        Password = password,
        HospitalCode = "BV01",
        PatientCode = "BN01",
        AdmissionCode = "VV01",
        DepartmentCode = "NOI",
        SignatoryCode = "NV03",
        UserCode = "bs.emr",
        FileDocTypeCode = "BENHAN",
        FileName = "BENHAN_VV01.pdf",
        FileBytes = Encoding.UTF8.GetBytes(content)
    };

    static string Text(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

    [Fact]
    public void ProcessEmrFile_ReturnsTheStoredFile_ASecondSendCancelsAndReplacesTheFirst()
    {
        var service = new EmrFileProcessingService(url);

        Assert.Equal("bản 1", Text(service.ProcessEmrFile(Request("bản 1"))));
        // The server refuses a second record under the same key, so getting "bản 2" back shows the
        // service cancels and resends.
        Assert.Equal("bản 2", Text(service.ProcessEmrFile(Request("bản 2"))));

        // Cancelling matches on the key fields only, so empty content is enough; ErrorCode 0 is
        // the server's success.
        Assert.Contains("\"ErrorCode\":0", service.SendCancelFileSignCode(Request("")));
        Assert.Equal("bản 3", Text(service.ProcessEmrFile(Request("bản 3"))));
    }

    [Fact]
    public void ProcessEmrFile_WrongPasswordOrNoFile_Fails()
    {
        var service = new EmrFileProcessingService(url);

        Assert.Equal("Lỗi xử lý file EMR: Đăng nhập thất bại hoặc không lấy được token", Assert.Throws<Exception>(() => service.ProcessEmrFile(Request("x", "sai"))).Message);
        // This message differs from the server's missing-file answer, so empty bytes are refused
        // before anything is sent.
        Assert.Equal("Lỗi xử lý file EMR: FileBytes không được để trống", Assert.Throws<Exception>(() => service.ProcessEmrFile(Request(""))).Message);
    }

    [Fact]
    public void SaveFileFromBase64_WritesTheFile_NothingForEmpty_RejectsMalformed()
    {
        var service = new EmrFileProcessingService(url);
        string path = Path.GetTempFileName();
        // GetTempFileName creates the file; deleting it leaves a free path, so the next check can
        // show that empty input writes nothing.
        File.Delete(path);

        service.SaveFileFromBase64("", path);
        Assert.False(File.Exists(path));
        service.SaveFileFromBase64(Convert.ToBase64String(Encoding.UTF8.GetBytes("hồ sơ")), path);
        Assert.Equal("hồ sơ", File.ReadAllText(path));
        Assert.Throws<ArgumentException>(() => service.SaveFileFromBase64("không phải base64", path));
    }

    [Fact]
    public void PrintWithDefault_WithRecord_SignsThroughTheEmrServer_ElsePrints()
    {
        // Employee NV03 is tied to the account bs.emr, the user passed to PrintWithDefault below.
        Staff("NV03", "bs.emr");
        Setting("emr.url", url);
        Setting("emr.username", "emr");
        Setting("emr.password", "emr123");
        Setting("emr.hospitalcode", "BV01");
        SaveDesign("BenhAnNoiKhoa", Report("Bệnh án nội khoa"));
        Printer("default");
        Xtra.SetNew();
        var hoso = new HOSO { MaBenhNhan = "BN01", MaVaoVien = "VV02", MaKhoa = "NOI" };
        bool printed = true;

        // Shown saves the PDF shown in the viewer and closes the viewer; returning false with no
        // printed file means the report went to the EMR server instead of the printer.
        byte[] shown = Shown(() => printed = Xtra.PrintWithDefault("BenhAnNoiKhoa", "Bệnh án", "bs.emr", "BENHAN", Report("Mặc định"), Hoso: hoso));

        Assert.False(printed);
        Assert.Contains("Bệnh án nội khoa", Helpers.Text(shown));
        Assert.Empty(Printed("default"));

        // Without an EMR url, the same call is expected to print normally and return true.
        Setting("emr.url", null);
        Assert.True(Xtra.PrintWithDefault("BenhAnNoiKhoa", "Bệnh án", "bs.emr", "BENHAN", Report("Mặc định"), Hoso: hoso));
        Assert.Single(Printed("default"));
    }
}
