// Stand-ins for namespaces of DevExpress and of Janus Systems' grid that only a using names.
// An empty namespace does not reach another assembly, so XtraRPT.csproj compiles this file itself.
namespace DevExpress.Utils { }
namespace DevExpress.Data.Filtering { }
namespace DevExpress.XtraReports.UI.PivotGrid { }
namespace Janus.Windows.GridEX { }
