// Sign-in stand-in: the larger program's sign-in is not rebuilt. This handler puts into the session what the
// request names (userid, Segmentname, LastCompany, UserSegID) and goes to the page; named no user, it says so.
using System.Web;
using System.Web.SessionState;

namespace Stubs
{
    public class SignIn : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            if (context.Request.QueryString["userid"] == null)
            {
                context.Response.Write("Not signed in: SignIn.axd?userid=...&LastCompany=...&Segmentname=...&UserSegID=...");
                return;
            }
            foreach (string key in context.Request.QueryString)
                context.Session[key] = context.Request.QueryString[key];
            context.Response.Redirect("~/Segments/AllSeg/UciUpload.aspx");
        }
    }
}
