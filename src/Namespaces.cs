// Namespaces of the program that Xtra.cs names by a using and that hold nothing it uses.
namespace PELBETOR.DocDataBase { }
namespace PELBETOR.TMXS { }
namespace PELBETOR.CtrlDev.ClsXtraRPT { }
namespace PELBETOR.Adapter.Datatypes { }
namespace PELBETOR.CtrlDev.Themes.ControlsEx.ThemesXKham { }
namespace PELBETOR.Entity.EntityWS { }
namespace LORDELIX.XML4750 { }
