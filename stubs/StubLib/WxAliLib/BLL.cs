// Stand-in for the namespace WxAliLib.BLL of the WeChat/Alipay/UnionPay library: src only names it in a using directive.
namespace WxAliLib.BLL
{
    /// <summary>
    /// 空类型：一个命名空间只有含类型才出现在程序集里，`using WxAliLib.BLL;` 才能解析
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
