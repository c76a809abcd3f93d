// using 指令引用、但其中无类型被使用的命名空间
namespace RALNONO_Parking.BLL.PlatInterface { }
namespace RALNONO_Parking.Model.View { }
namespace RALNONO_Parking.Commons.CommonBusiness.DTO { }
namespace videoDataUpdate.BLL { }
namespace WxAliLib.BLL { }
namespace Commons { }
namespace ObviTix.Entity { }
