// Stand-in for BestHTTP's namespaces BestHTTP.Cookies and BestHTTP.Forms (imported by the game, nothing used from them).
namespace BestHTTP.Cookies
{
    public class Cookie { }
}

namespace BestHTTP.Forms
{
    public class HTTPFormBase { }
}
