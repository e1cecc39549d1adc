using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.SessionState;
using BusinessLogicLayer;

/// <summary>
/// Client Search Of The Page : Runs The Query That The Page Gave (GetClient_SegmentFilterBetweenRegDate) With The
/// Letters Typed As @RequestLetter, For A Signed In User; Answers A Line "Value!Text" A Client
/// </summary>
public class Segments_AllSeg_ClientSearch : IHttpHandler, IReadOnlySessionState
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        if (context.Session["userid"] == null)
            return;
        DbCommand oCommand = GenericMethod.NewCommand(context.Request.Form["query"], CommandType.Text);
        GenericMethod.AddParameter(oCommand, "@RequestLetter", context.Request.Form["letters"]);
        context.Response.ContentType = "text/plain";
        foreach (DataRow dr in GenericMethod.Fill(oCommand).Tables[0].Rows)
            context.Response.Write(dr["ValueField"] + "!" + dr["TextField"] + "\n");
    }
}
