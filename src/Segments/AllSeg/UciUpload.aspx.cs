/*
 * Builds an exchange upload text file for the session's segment from the UCIUPLOAD stored
 * procedure, and lets the user record that file and download it. It also lets the user export
 * mismatched records to Excel. A DevExpress callback on CbpSuggestISIN runs Uciupload, writes
 * segment-specific header and row formats under ExportFiles/UCI, and returns totals to the browser
 * through JSProperties. The file name and relative path are kept in Session, so the Generate
 * callback must run before cmbExport_SelectedIndexChanged can insert the Trans_ExportFiles row and
 * stream the file. A separate page callback (RaiseCallbackEvent followed by GetCallbackResult)
 * answers client-list requests through the shared data field.
 */
using DevExpress.Web.ASPxEditors;
using System;
using System.IO;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BusinessLogicLayer;
using UtilityLayer;
using DevExpress.Web.ASPxCallbackPanel;


public partial class Segments_AllSeg_UciUpload : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Controls from the page markup. The two date edits, ddlAccountTypebse, the three checkboxes,
    /// RblClient, HDNClient and txtBatch are the inputs that Uciupload turns into stored procedure
    /// parameters.
    /// </summary>
    protected ASPxComboBox ddlAccountType;
    protected ASPxComboBox ddlAccountTypebse;
    protected ASPxCheckBox CbMdfyMblEml;
    protected ASPxCheckBox CbMdfAdh;
    protected ASPxCheckBox CbMdfAdd;
    protected ASPxLabel RDLabel1;
    protected ASPxDateEdit dtDate;
    protected ASPxDateEdit dtToDate;
    protected ASPxRadioButtonList RblClient;
    protected System.Web.UI.WebControls.TextBox txtBatch;
    protected HtmlGenericControl AvlBatchtxt;
    protected ASPxButton BtnShow;
    protected System.Web.UI.WebControls.TextBox txtSelectionID;
    protected ListBox lstSelection;
    protected System.Web.UI.WebControls.TextBox txtSelectionID_hidden;
    protected HiddenField HDNClient;
    protected System.Web.UI.WebControls.Button BtnForExportEvent;
    protected System.Web.UI.WebControls.Button BtnForExportEvent1;
    protected HtmlGenericControl B_Total;
    protected HtmlGenericControl B_Success;
    protected HtmlGenericControl B_Error;
    protected HtmlGenericControl B_Filename;
    protected ASPxButton btndownload;
    protected ASPxButton btnexcell;
    protected ASPxCallbackPanel CbpSuggestISIN;
    protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl PopUp_ScripAlert;
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    /// <summary>
    /// Reply text set by RaiseCallbackEvent and returned by GetCallbackResult in the same callback
    /// request; it stays null when no branch assigns it.
    /// </summary>
    string data;
    #region "Product Specific Settings "


    /// <summary>
    /// Helper objects are re-created immediately before most uses rather than being shared across
    /// methods.
    /// </summary>
    GenericMethod oGenericMethod;
    GenericStoreProcedure oGenericStoreProcedure;
    /// <summary>
    /// Result of Uciupload, read by table index: table 0 holds the rows written to the file, tables
    /// 1 and 2 hold single total and success values, table 3's row count is the failure count, and
    /// table 4 feeds the Excel export.
    /// </summary>
    DataSet Gridbind = new DataSet();
    /// <summary>
    /// Written by CallUserList and then rewritten and read by RaiseCallbackEvent within the same
    /// callback.
    /// </summary>
    string CombinedGroupByQuery;
    protected DateTime currentFromDate;
    protected DateTime currentToDate;
    /// <summary>
    /// Static, so one value is shared by every instance of this page in the application domain, not
    /// kept per user.
    /// </summary>
    static string fromDateValue;
    static string toDateValue;
    /// <summary>
    /// Filled by cmbExport_SelectedIndexChanged from Trans_ExportFiles lookups; idfilepath is the
    /// relative path DownloadFile maps and streams, and it stays empty when no row is found.
    /// </summary>
    string id;
    string idfilename = string.Empty;
    string idfilepath = string.Empty;
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }

    /// <summary>
    /// BindClients Call By User For binding Client
    /// </summary>
    /// <param name="WhichCall">Which Name to pass</param>
    void CallUserList(String WhichCall, String from, String To)
    {
        String Segmentname;
        // Convert.ToDateTime returns DateTime.MinValue for a null editor value, so an empty date
        // edit still yields a formatted string here.
        fromDateValue = Convert.ToDateTime(dtDate.Value).ToString("yyyy-MM-dd");
        toDateValue = Convert.ToDateTime(dtToDate.Value).ToString("yyyy-MM-dd");
        // Callback date strings are normalised to a four-digit year with two-digit month and day;
        // text that cannot be parsed throws FormatException.
        from = Convert.ToDateTime(from).ToString("yyyy-MM-dd");
        To = Convert.ToDateTime(To).ToString("yyyy-MM-dd");
        oGenericMethod = new GenericMethod();
        // Only this call name does anything; for any other value CombinedGroupByQuery is left
        // unchanged.
        if (WhichCall == "CallAjax-Client")
        {

            // The segment name gets spaces around its hyphen, so "NSE-CM" becomes "NSE - CM", and
            // is then wrapped in single quotes for the query helper.
            Segmentname = Session["Segmentname"].ToString().Replace("-", " - ");
            CombinedGroupByQuery = oGenericMethod.GetClient_SegmentFilterBetweenRegDate(Session["LastCompany"].ToString(), "'" + Segmentname + "'", from, To);
        }

    }

    #region ICallbackEventHandler Members

    /// <summary>
    /// The argument's text before the first '@' selects the action: "CallAjax-Client@from@to"
    /// returns a client query, and anything else is parsed as '^'-separated row records whose
    /// CLIENT entries are collected into a quoted list.
    /// </summary>
    void System.Web.UI.ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {
        // With no '@' in the argument, the whole argument becomes the call name.
        string Call = eventArgument.Split('@')[0];
        if (Call == "CallAjax-Client")
        {
            // A CallAjax-Client argument without both date parts throws IndexOutOfRangeException
            // here.
            string fromDate = eventArgument.Split('@')[1];
            string toDate = eventArgument.Split('@')[2];
            CallUserList(Call, fromDate, toDate);
            // Each backslash-quote pair in the helper's text becomes a plain single quote before
            // the text is sent back with the "AjaxQuery@" prefix.
            CombinedGroupByQuery = CombinedGroupByQuery.Replace("\\'", "'");
            data = "AjaxQuery@" + CombinedGroupByQuery;
        }
        else
        {
            // Example: "a~b~c~d~101~CLIENT^e~f~g~h~102~CLIENT" gives two records, and the fifth
            // '~' field of each is collected, so data ends as "Client@'101','102'".
            string[] Values = Call.Split('^');
            string s = "";
            for (int count = 0; count < Values.Length; count++)
            {
                // Only the part of each record before '!' is examined.
                string[] value = Values[count].Split('!');
                String[] Fields = value[0].Split('~');
                // The last '~' field is the row type; records of any other type are skipped.
                String WhichAjaxRowClick = Fields[Fields.Length - 1];
                if (WhichAjaxRowClick == "CLIENT")
                {
                    if (s == "")
                        s = "'" + Fields[4] + "'";
                    else
                        s = s + ",'" + Fields[4] + "'";
                    // data is rewritten with the growing list after each match, so after the loop
                    // it holds every collected id; if nothing matches it is never assigned.
                    data = "Client@" + s;
                }
            }
        }
    }

    string System.Web.UI.ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }

    #endregion
    #endregion
    /// <summary>
    /// Page PreInit Event Raised
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_PreInit(object sender, System.EventArgs e)
    {
        //Page Initialization for InitComplete Events are coded in Generic C# File
        //In Repect to this Page Load Last.
        if (!IsPostBack)
        {
            string[] PageSelectedValue = null;
            oGenericMethod = new GenericMethod();
            // Both initialisers run only on the first request and receive a null value array.
            oGenericMethod.PageInitializer(GenericMethod.WhichCall.Date, PageSelectedValue);
            oGenericMethod.PageInitializer(GenericMethod.WhichCall.PreviousClients, PageSelectedValue);
        }
    }
    /// <summary>
    /// Kept in Session so the name chosen during the Generate callback is still available on the
    /// later export postback.
    /// </summary>
    public string filename
    {
        get { return (string)Session["file"]; }
        set { Session["file"] = value; }
    }
    public string savefilepath
    {
        get { return (string)Session["filepath"]; }
        set { Session["filepath"] = value; }
    }
    /// <summary>
    /// Page Event Raised On Page Load.
    /// </summary>
    /// <param name="sender">Default</param>
    /// <param name="e">Default Event</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a logged-in user, only the SignOff script is registered and the method returns
        // before the CallServer script is registered.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }
        Page.ClientScript.RegisterStartupScript(this.GetType(), "PageLoad", "<script>Page_Load();</script>");


        // for spanshowHide.....BSE Account type ...


        if (Session["Segmentname"].ToString() == "BSE-CM" || Session["Segmentname"].ToString() == "BSE-FO" || Session["Segmentname"].ToString() == "BSE-CDX")
        {
            // The BSE account-type span is shown only for the three BSE segments.
            Page.ClientScript.RegisterStartupScript(this.GetType(), "spanshow", "<script>spanshowhide('show');</script>");
        }
        else
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "spanhide", "<script>spanshowhide('hide');</script>");
        }

        // for spanshowHide.....BSE Account type ...




        // for spanshowHide.....NSE Account type ...



        if (Session["Segmentname"].ToString() == "BSE-CM" || Session["Segmentname"].ToString() == "BSE-FO" || Session["Segmentname"].ToString() == "NSE-CM" || Session["Segmentname"].ToString() == "NSE-FO" || Session["Segmentname"].ToString() == "NSE-CDX" || Session["Segmentname"].ToString() == "BSE-CDX")
        {
            // The account-type area is shown for the three BSE and the three NSE segments and
            // hidden for all others.
            Page.ClientScript.RegisterStartupScript(this.GetType(), "accountshow", "<script>accounttypehowhide('show');</script>");
        }
        else
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "accounthide", "<script>accounttypehowhide('hide');</script>");
        }

        // for spanshowHide.....NSE Account type ...
        if (!IsPostBack)
        {
            //Cleaer FileName
            filename = "";
            // A first visit starts with no generated file recorded, so an export on this page
            // needs a fresh Generate call.
            savefilepath = "";
            //Clear Callback JS Properties
            CbpSuggestISIN.JSProperties["cpall"] = null;
            // Cleared so the browser shows no totals from an earlier generation.
            CbpSuggestISIN.JSProperties["cpsuccess"] = null;
            CbpSuggestISIN.JSProperties["cpfail"] = null;
            Page.ClientScript.RegisterStartupScript(this.GetType(), "Reset", "<script>Reset();</script>");
            // Both date edits default to the session's server date, not to the web server clock.
            dtDate.Date = Convert.ToDateTime(Session["serverdate"].ToString());
            dtToDate.Date = Convert.ToDateTime(Session["serverdate"].ToString());
            //Batch Number
            AvlBatchtxt.InnerText = GetNextBatchNumber();
        }
        //CallBack String into Javascript
        String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        // Defines a client function CallServer(arg, context) that posts arg to RaiseCallbackEvent
        // and hands the result to the client function ReceiveServerData.
        String callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
        // Registered on every request, including postbacks, so the client function always exists
        // once the session check passes.
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
    }

    //Get Next Batch NUmber
    private string GetNextBatchNumber()
    {
        oGenericMethod = new GenericMethod();
        // Returns one greater than the highest UCI batch number stored for this user segment with
        // a create date equal to today's date from GetDate; with no such rows it returns 1.
        // Existing batches 1 and 2 give 3. Convert.ToInt16 throws OverflowException if the segment
        // id exceeds 32767.
        DataTable dt = oGenericMethod.GetDataTable("Select Case When (Max(ExportFiles_BatchNumber)) is null then 1 else Max(ExportFiles_BatchNumber)+1 End MaxBatchNo from Trans_ExportFiles where ExportFiles_Segment=" + Convert.ToInt16(Session["UserSegID"]) + " and exportfiles_type='UCI' and ExportFiles_CreateDateTime=(DATEADD(dd, 0, DATEDIFF(dd, 0, '" + oGenericMethod.GetDate() + "')))");
        // The single value from the first row and first column is returned as text.
        return Convert.ToString(dt.Rows[0][0]);
    }
    /// <summary>
    /// Ucupload_Click Function fro Generate Data
    /// </summary>
    /// <returns>return Dataset</returns>
    private DataSet Uciupload()
    {
        // Name and value pairs that mirror param, but with values quoted as SQL literals. They are
        // used only for the optional debug dump.
        string[,] str = new string[10, 2];
        string clientIds = "";
        // Index 1 of RblClient means selected clients, taken from HDNClient as a comma list; any
        // other choice sends "NA".
        if (RblClient.SelectedIndex == 1)
            clientIds = HDNClient.Value;
        else
            clientIds = "NA";

        DataSet dataSet = new DataSet();
        string[] param = new string[10];
        // Each entry is a pipe-joined string of name, DB type, size, value and ParamType.Out, in
        // the layout GenericStoreProcedure is given. The client list uses size -1.
        param[0] = "Segmentname|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|50|" + Session["Segmentname"].ToString().Replace("-", " - ") + "|" + GenericStoreProcedure.ParamType.Out;
        param[1] = "Company|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|20|" + System.Web.HttpContext.Current.Session["LastCompany"].ToString() + "|" + GenericStoreProcedure.ParamType.Out;
        param[2] = "Clientsinternalid|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|-1|" + clientIds + "|" + GenericStoreProcedure.ParamType.Out;
        param[3] = "Fromdate|" + GenericStoreProcedure.ParamDBType.Datetime + "|25|" + dtDate.Date + "|" + GenericStoreProcedure.ParamType.Out;
        param[4] = "@Todate|" + GenericStoreProcedure.ParamDBType.Datetime + "|25|" + dtToDate.Date + "|" + GenericStoreProcedure.ParamType.Out;

        // BSE segments send the BSE account type, NSE segments send the same combo's value, and
        // all other segments send an empty account type. Every segment sends the batch text.
        if (Session["Segmentname"].ToString() == "BSE-CM" || Session["Segmentname"].ToString() == "BSE-FO" || Session["Segmentname"].ToString() == "BSE-CDX")
        {
            param[5] = "@BseAccounttype|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|15|" + ddlAccountTypebse.Value + "|" + GenericStoreProcedure.ParamType.Out;
            param[6] = "@Batuser|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|15|" + txtBatch.Text + "|" + GenericStoreProcedure.ParamType.Out;

        }
        else
        {
            if (Session["Segmentname"].ToString() == "NSE-CM" || Session["Segmentname"].ToString() == "NSE-FO" || Session["Segmentname"].ToString() == "NSE-CDX")
            {
                param[5] = "@BseAccounttype|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|15|" + ddlAccountTypebse.Value + "|" + GenericStoreProcedure.ParamType.Out;
            }
            else
            {
                param[5] = "@BseAccounttype|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|15|" + "" + "|" + GenericStoreProcedure.ParamType.Out;
            }
            param[6] = "@Batuser|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|15|" + txtBatch.Text + "|" + GenericStoreProcedure.ParamType.Out;
        }

        // Each checkbox is passed as the literal text "True" or "False".
        if (CbMdfyMblEml.Checked)
        {
            param[7] = "@OnlyEmailMobile|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|15|True|" + GenericStoreProcedure.ParamType.Out;
        }
        else
        {
            param[7] = "@OnlyEmailMobile|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|15|False|" + GenericStoreProcedure.ParamType.Out;
        }

        if (CbMdfAdh.Checked)
        {
            param[8] = "@OnlyAdhaar|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|12|True|" + GenericStoreProcedure.ParamType.Out;
        }
        else
        {
            param[8] = "@OnlyAdhaar|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|12|False|" + GenericStoreProcedure.ParamType.Out;
        }


        if (CbMdfAdd.Checked)
        {
            param[9] = "@OnlyAddress|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|12|True|" + GenericStoreProcedure.ParamType.Out;
        }
        else
        {
            param[9] = "@OnlyAddress|" + GenericStoreProcedure.ParamDBType.VARCHAR + "|12|False|" + GenericStoreProcedure.ParamType.Out;
        }

        str[0, 0] = "Segmentname";
        str[0, 1] = "'" + Session["Segmentname"].ToString().Replace("-", " - ") + "'";
        str[1, 0] = "Company";
        str[1, 1] = "'" + System.Web.HttpContext.Current.Session["LastCompany"].ToString() + "'";
        str[2, 0] = "Clientsinternalid";
        // Commas in the client list become quoted separators inside doubled quotes: "A,B" becomes
        // ''A','B''.
        str[2, 1] = "''" + clientIds.Replace(",", "','") + "''";
        str[3, 0] = "Fromdate";
        str[3, 1] = "'" + dtDate.Value + "'";
        str[4, 0] = "Todate";
        str[4, 1] = "'" + dtToDate.Value + "'";

        if (Session["Segmentname"].ToString() == "BSE-CM" || Session["Segmentname"].ToString() == "BSE-FO" || Session["Segmentname"].ToString() == "BSE-CDX")
        {
            str[5, 0] = "BseAccounttype";
            str[5, 1] = "'" + ddlAccountTypebse.Value + "'";
            str[6, 0] = "Batuser";
            str[6, 1] = "'" + txtBatch.Text + "'";
        }
        else
        {
            if (Session["Segmentname"].ToString() == "NSE-CM" || Session["Segmentname"].ToString() == "NSE-FO" || Session["Segmentname"].ToString() == "NSE-CDX")
            {
                str[5, 0] = "BseAccounttype";
                str[5, 1] = "'" + ddlAccountTypebse.Value + "'";
            }

            else
            {
                str[5, 0] = "BseAccounttype";
                // For segments outside BSE and NSE this value is an empty string without quotes,
                // unlike every other entry.
                str[5, 1] = "";
            }

            str[6, 0] = "Batuser";
            str[6, 1] = "'" + txtBatch.Text + "'";
        }

        if (CbMdfyMblEml.Checked)
        {
            str[7, 0] = "OnlyEmailMobile";
            str[7, 1] = "'True'";
        }
        else
        {
            str[7, 0] = "OnlyEmailMobile";
            str[7, 1] = "'False'";
        }

        if (CbMdfAdh.Checked)
        {
            str[8, 0] = "OnlyAdhaar";
            str[8, 1] = "'True'";
        }
        else
        {
            str[8, 0] = "OnlyAdhaar";
            str[8, 1] = "'False'";
        }


        if (CbMdfAdd.Checked)
        {
            str[9, 0] = "OnlyAddress";
            str[9, 1] = "'True'";
        }
        else
        {
            str[9, 0] = "OnlyAddress";
            str[9, 1] = "'False'";
        }

        oGenericMethod = new GenericMethod();
        // When the segment's GS_DEBUGSTATE setting is 1, the procedure call text built from str is
        // written to a file such as UCIUPLOAD_yyyyMMddHHmmss.txt before the real call is made.
        if (oGenericMethod.CallGeneric_ScalerFunction_Int("GetGlobalSettingsValue", HttpContext.Current.Session["UserSegID"].ToString() + "~" + "GS_DEBUGSTATE") == 1)
        {
            string sDateTime, FileName;
            sDateTime = oGenericMethod.GetDate().ToString("yyyyMMddHHmmss");
            FileName = "../../../ExportFiles/ServerDebugging/UCIUPLOAD_" + sDateTime + ".txt";
            oGenericMethod.WriteFile(oGenericMethod.OldSpExecuteWriter(str, "UCIUPLOAD"), FileName, false);
        }
        oGenericStoreProcedure = new GenericStoreProcedure();
        // The content is prepared from the same param array before the data set is fetched.
        oGenericStoreProcedure.PrepareExecuteSpContent(param, "UCIUPLOAD");
        dataSet = oGenericStoreProcedure.Procedure_DataSet(param, "UCIUPLOAD");
        // Returns null when the procedure produced no tables; both callers check for null before
        // indexing.
        if (dataSet.Tables.Count > 0)
        {
            return dataSet;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// CbpSuggestISIN_Callback Event Raised On Button Click
    /// </summary>
    /// <param name="source">Default</param>
    /// <param name="e">Default Event Call</param>
    protected void CbpSuggestISIN_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        // Results from any earlier callback are cleared first, so an early return leaves only the
        // values set in this call.
        CbpSuggestISIN.JSProperties["cpall"] = null;
        CbpSuggestISIN.JSProperties["cpsuccess"] = null;
        CbpSuggestISIN.JSProperties["cpfail"] = null;
        oGenericMethod = new GenericMethod();

        // The command is the text before the first '~', and only "Generate" is acted on.
        string strSplitCommand = e.Parameter.Split('~')[0];
        if (strSplitCommand == "Generate")
        {
            string Path;

            Gridbind = Uciupload();
            if (Gridbind != null)
            {
                if (Gridbind.Tables.Count != 0)
                {
                    string vLine = "";
                    string M = "";
                    string fromdate_dt = "";
                    string strDay = "";
                    string strMonth = "";
                    //Datetime final
                    if (txtBatch.Text.Length == 1)
                    {
                        M = "0" + txtBatch.Text;
                    }
                    else
                    {
                        M = txtBatch.Text;
                    }

                    // File names and the header date use the web server's current time, not the
                    // date edits or Session["serverdate"].
                    DateTime dtTodayDetails = System.DateTime.Now;

                    // Day and month are padded to two digits, so fromdate_dt has the form
                    // ddMMyyyy; a date with day 7 and month 3 gives "0703" followed by the year.
                    if (dtTodayDetails.Date.Day >= 10)
                    {
                        strDay = dtTodayDetails.Date.Day.ToString();
                    }
                    else
                    {
                        strDay = ("0" + dtTodayDetails.Date.Day.ToString());
                    }

                    if (dtTodayDetails.Date.Month >= 10)
                    {
                        strMonth = dtTodayDetails.Date.Month.ToString();
                    }
                    else
                    {
                        strMonth = ("0" + dtTodayDetails.Date.Month.ToString());
                    }
                    fromdate_dt = strDay + strMonth + dtTodayDetails.Date.Year.ToString();
                    oGenericMethod = new GenericMethod();
                    // The trimmed exch_TMCode of the user's segment is placed in both the file
                    // name and the header; if no row exists, Rows[0] throws.
                    DataTable dtexch = oGenericMethod.GetDataTable("Select ltrim(rtrim(exch_TMCode)) from tbl_master_companyExchange where exch_internalID='" + System.Web.HttpContext.Current.Session["usersegid"].ToString() + "'");
                    string exch = dtexch.Rows[0][0].ToString();
                    /* Nse */
                    if (Session["Segmentname"].ToString() == "NSE-CM" || Session["Segmentname"].ToString() == "NSE-CDX" || Session["Segmentname"].ToString() == "NSE-FO")
                    {
                        // Account type "N" gives the name UCI_yyyyMMdd.T<batch>, and any other
                        // type gives UCI_MOD_yyyyMMdd.T<batch>. For example, batch "05" ends in
                        // ".T05".
                        if (Convert.ToString(ddlAccountTypebse.SelectedItem.Value) == "N")
                        {
                            Path = "UCI_" + dtTodayDetails.Date.Year + strMonth + strDay + ".T" + M.Trim();
                        }
                        else
                        {
                            Path = "UCI_MOD_" + dtTodayDetails.Date.Year + strMonth + strDay + ".T" + M.Trim();
                        }
                        // Pipe-separated header: 10, M, the code, ddMMyyyy, the batch and the data
                        // row count.
                        vLine = "10" + "|" + "M" + "|" + exch + "|" + fromdate_dt + "|" + M.Trim() + "|" + Gridbind.Tables[0].Rows.Count;
                        filename = Path;
                    }

                    /* MCX SX */
                    if (Session["Segmentname"].ToString() == "MCXSX-CM" || Session["Segmentname"].ToString() == "MCXSX-CDX" || Session["Segmentname"].ToString() == "MCXSX-FO")
                    {
                        // MCXSX segments use a comma-separated header with the same fields and a
                        // name of the form MCX-SX_ddMMyyyy_UCC<code>.M<batch>.
                        Path = "MCX-SX_" + fromdate_dt + "_UCC" + exch + ".M" + M.Trim();
                        vLine = "10" + "," + "M" + "," + exch + "," + fromdate_dt + "," + M.Trim() + "," + Gridbind.Tables[0].Rows.Count;
                        filename = Path;
                    }

                    /* MCX COMM */
                    if (Session["Segmentname"].ToString() == "MCX-COMM")
                    {
                        // The MCX-COMM file has the same layout as the MCXSX file, with an MCX_
                        // name prefix.
                        Path = "MCX_" + fromdate_dt + "_UCC" + exch + ".M" + M.Trim();
                        vLine = "10" + "," + "M" + "," + exch + "," + fromdate_dt + "," + M.Trim() + "," + Gridbind.Tables[0].Rows.Count;
                        filename = Path;
                    }

                    /* BSE */
                    if (Session["Segmentname"].ToString() == "BSE-CM" || Session["Segmentname"].ToString() == "BSE-FO" || Session["Segmentname"].ToString() == "BSE-CDX")
                    {
                        if (M == "")
                        {
                            M = "01";
                        }
                        if (CbMdfyMblEml.Checked)
                        {
                            oGenericMethod = new GenericMethod();
                            string[] getExchangeMaxText = oGenericMethod.GetFieldValue1("tbl_master_companyExchange", "exch_TMCode", "exch_internalId=" + HttpContext.Current.Session["usersegid"].ToString(), 1);
                            // With the mobile/email option, the name is NOME, then ddMMyy, a dot
                            // and the code read through GetFieldValue1.
                            Path = "NOME" + dtTodayDetails.Date.ToString("ddMMyy") + "." + getExchangeMaxText[0];
                        }
                        else
                        {
                            // Otherwise the name is UCI_yyyyMMdd_ followed by the account type,
                            // the batch and .txt.
                            Path = "UCI_" + dtTodayDetails.Date.Year + strMonth + strDay + "_" + ddlAccountTypebse.SelectedItem.Value + M.Trim() + ".txt";
                        }

                        // BSE files have no header line.
                        vLine = "";
                        filename = Path;
                    }
                    string uciFolder = Server.MapPath("../ExportFiles/UCI/");
                    // A name that resolves outside the UCI folder, such as one containing "..\",
                    // clears both session values and reports "error" without writing any file.
                    if (!IsInsideFolder(uciFolder, uciFolder + filename))
                    {
                        filename = "";
                        savefilepath = "";
                        CbpSuggestISIN.JSProperties["cpall"] = "error";
                        return;
                    }
                    // This relative path is later mapped from the page's parent folder by
                    // DownloadFile, so it points at the same UCI folder as uciFolder.
                    savefilepath = "ExportFiles/UCI/" + filename;

                    //Path
                    string File = uciFolder + filename;
                    // Both folder levels are created when they are missing, before the writer
                    // opens the file.
                    if (!Directory.Exists(Server.MapPath("../ExportFiles")))
                    {
                        Directory.CreateDirectory(Server.MapPath("../ExportFiles"));
                    }
                    if (!Directory.Exists(Server.MapPath("../ExportFiles/UCI")))
                    {
                        Directory.CreateDirectory(Server.MapPath("../ExportFiles/UCI"));
                    }
                    // An existing file with the same name is overwritten, not appended to.
                    using (StreamWriter objStreamWriter = new StreamWriter(File, false))
                    {
                        if (Session["Segmentname"].ToString().Contains("BSE") == false)
                        {
                            objStreamWriter.Write(vLine);
                            objStreamWriter.Write(objStreamWriter.NewLine);
                        }
                        int intColumnCount = Gridbind.Tables[0].Columns.Count;
                        // For NSE, columns 2 through Count-2 are written. The first two and the
                        // last column are skipped. For example, with 6 columns, columns 2 and 3
                        // are each followed by '|' and column 4 ends the line without one.
                        if (Session["Segmentname"].ToString().Contains("NSE"))
                        {
                            foreach (DataRow myDataRow in Gridbind.Tables[0].Rows)
                            {
                                for (int i = 2; i < intColumnCount - 1; i++)
                                {
                                    // The final written column is checked before DBNull, so a null
                                    // there is written as empty text with no separator.
                                    if (i == intColumnCount - 2)
                                    {
                                        objStreamWriter.Write(myDataRow[i].ToString().Trim());
                                    }
                                    else if (Convert.IsDBNull(myDataRow[i]) == false)
                                    {
                                        // "01-Jan-1900" is written as an empty field; a null field
                                        // is written as a bare '|'.
                                        if (myDataRow[i].ToString() == "01-Jan-1900")
                                        {
                                            myDataRow[i] = "";
                                        }
                                        objStreamWriter.Write(myDataRow[i].ToString().Trim() + "|");
                                    }
                                    else
                                    {
                                        objStreamWriter.Write("|");
                                    }
                                }

                                objStreamWriter.Write(objStreamWriter.NewLine);
                            }
                        }
                        else if (Session["Segmentname"].ToString().Contains("BSE"))
                        {
                            foreach (DataRow myDataRow in Gridbind.Tables[0].Rows)
                            {

                                // For BSE, every non-null column is written back to back with no
                                // separator, because the procedure's columns already hold the file
                                // layout.
                                for (int i = 0; i < intColumnCount; i++)
                                {
                                    if (Convert.IsDBNull(myDataRow[i]) == false)
                                    {
                                        objStreamWriter.Write(myDataRow[i]);
                                    }
                                }

                                objStreamWriter.Write(objStreamWriter.NewLine);
                            }

                        }
                        else
                        {
                            // For all other segments, values are comma-separated, embedded commas
                            // are removed from each value, and "01011900" is blanked in every
                            // column except the last.
                            foreach (DataRow myDataRow in Gridbind.Tables[0].Rows)
                            {
                                for (int i = 0; i < intColumnCount; i++)
                                {
                                    if (i == intColumnCount - 1)
                                    {
                                        if (myDataRow[i].ToString().Contains(","))
                                        {
                                            myDataRow[i] = myDataRow[i].ToString().Replace(",", "");
                                        }

                                        objStreamWriter.Write(myDataRow[i].ToString().Trim());
                                    }
                                    else
                                    {
                                        if (myDataRow[i].ToString().Contains(","))
                                        {
                                            myDataRow[i] = myDataRow[i].ToString().Replace(",", "");
                                        }

                                        if (myDataRow[i].ToString() == "01011900")
                                        {
                                            myDataRow[i] = "";
                                        }

                                        objStreamWriter.Write(myDataRow[i].ToString().Trim() + ",");
                                    }
                                }

                                objStreamWriter.Write(objStreamWriter.NewLine);
                            }
                        }
                    }

                    // The totals expect the procedure to return at least four tables; the failure
                    // count is the number of rows in table 3, not a value read from a cell.
                    CbpSuggestISIN.JSProperties["cpall"] = Gridbind.Tables[1].Rows[0][0].ToString();
                    CbpSuggestISIN.JSProperties["cpsuccess"] = Gridbind.Tables[2].Rows[0][0].ToString();
                    if (Gridbind.Tables[3].Rows.Count > 0)
                    {
                        CbpSuggestISIN.JSProperties["cpfail"] = Gridbind.Tables[3].Rows.Count.ToString();
                    }
                    else
                    {
                        CbpSuggestISIN.JSProperties["cpfail"] = "0";
                    }

                    // With zero data rows the file is still written, holding only a header for
                    // segments that have one, but the client receives a message instead of a file
                    // name.
                    if (Gridbind.Tables[0].Rows.Count > 0)
                    {
                        CbpSuggestISIN.JSProperties["cpfile"] = filename;
                    }
                    else
                    {
                        CbpSuggestISIN.JSProperties["cpfile"] = "NO File Generated For Upload.";
                    }


                }
                else
                {
                    CbpSuggestISIN.JSProperties["cpall"] = "norecord";
                }
            }
            else
            {
                // A null data set from Uciupload is reported as "error".
                CbpSuggestISIN.JSProperties["cpall"] = "error";//New Error Condition Added
            }
        }
    }

    protected void cmbExport1_SelectedIndexChanged(object sender, EventArgs e)
    {
        ExcelFile objExcel = new ExcelFile();
        // The procedure is run again here, and only table 4 is exported, framed by a one-row
        // header naming the requesting user and a one-row footer.
        Gridbind = Uciupload();
        if (Gridbind != null && Gridbind.Tables.Count > 0)
        {
            //Get UCC Executive
            oGenericMethod = new GenericMethod();
            // Builds "first middle last[login]" for the current user id; the name parts are
            // trimmed and nulls become empty.
            DataTable dtUser = oGenericMethod.GetDataTable("select (Select ltrim(rtrim(isnull(cnt_firstName,'')))+' '+ltrim(rtrim(isnull(cnt_middleName,'')))+' '+ltrim(rtrim(isnull(cnt_lastName,''))) From tbl_master_contact where cnt_internalId= user_contactId)+ '['+user_loginId+']' From tbl_master_user where user_id=" + HttpContext.Current.Session["userid"] + "");

            DataTable dtTable = new DataTable();
            dtTable.Columns.Add(new DataColumn("Header", typeof(string)));
            DataRow dtRow = dtTable.NewRow();
            dtRow[0] = "All Red Mark (-1) Field Data Mandatory.Please Enter Mandatory Data!!!.UCC Generated By " + dtUser.Rows[0][0].ToString();
            dtTable.Rows.Add(dtRow);

            //Add FOOTER FOR EXCEL FILE
            DataTable dtfooter = new DataTable();
            dtfooter.Columns.Add(new DataColumn("Footer", typeof(string)));
            DataRow drnoresult = dtfooter.NewRow();
            drnoresult[0] = "* * *  End * * *";
            dtfooter.Rows.Add(drnoresult);

            oGenericMethod = new GenericMethod();
            // The date text from GetDate(113) has its colons and spaces removed before it is used
            // in the Excel file name.
            string currentDate = oGenericMethod.GetDate(113);
            string convertedDate = currentDate.Replace(":", "");
            convertedDate = convertedDate.Replace(" ", "");
            string filename = "MisMatched UCC Records_" + convertedDate;
            objExcel.ExportToExcelforCustomQuery(Gridbind.Tables[4], filename, dtTable, dtfooter);
        }
    }
    protected void cmbExport_SelectedIndexChanged(object sender, EventArgs e)
    {
        // A blank batch box is filled with the next free batch number before the record is
        // inserted.
        if (txtBatch.Text.Trim() == string.Empty)
        {
            txtBatch.Text = GetNextBatchNumber();
        }

        int batchNumber;
        // Text that is not a number leaves batchNumber at 0 for the insert.
        int.TryParse(txtBatch.Text.Trim(), out batchNumber);
        string strTableName = "Trans_ExportFiles";
        string ExportFiles = "ExportFiles_Segment,ExportFiles_Type,ExportFiles_BatchNumber,ExportFiles_Name,ExportFiles_Path,ExportFiles_CreateUser,ExportFiles_CreateDateTime ";
        string FieldsWithValues;
        // The file name and path come from Session as set by the Generate callback, and any single
        // quotes in them are doubled. The create date is the server's short date string.
        FieldsWithValues = "'" + Session["usersegid"].ToString() + "' ,'UCI'," + batchNumber + ",'" + EscapeSql(filename) + "','" + EscapeSql(savefilepath) + "','" + Session["userid"].ToString() + "','" + System.DateTime.Now.ToShortDateString() + "'";
        oGenericMethod = new GenericMethod();
        // The insert is sent as "SPECIFICCOL~table~columns~values" to the InsertIntoTable
        // procedure.
        oGenericMethod.CallGeneric_StoreProcedure("InsertIntoTable", "SPECIFICCOL~" + strTableName + "~" + ExportFiles + "~" + FieldsWithValues + "");
        oGenericMethod = new GenericMethod();
        // The new row's ID is found by matching the same column values; if several rows match, the
        // first one returned is used.
        DataTable tmpdt = oGenericMethod.GetDataTable("Trans_ExportFiles", "ExportFiles_ID", "ExportFiles_Segment='" + Convert.ToInt32(Session["usersegid"].ToString()) + "' and ExportFiles_Type='UCI'  and ExportFiles_Name='" + EscapeSql(filename) + "' and ExportFiles_Path='" + EscapeSql(savefilepath) + "' and ExportFiles_CreateUser='" + Session["userid"].ToString() + "' and ExportFiles_CreateDateTime='" + System.DateTime.Now.ToShortDateString() + "'");
        if (tmpdt.Rows.Count > 0)
        {
            id = tmpdt.Rows[0][0].ToString();
        }
        oGenericMethod = new GenericMethod();
        // The name and path are read back by that ID, so DownloadFile streams the path stored in
        // the table.
        DataTable tmpdtpath = oGenericMethod.GetDataTable("Trans_ExportFiles", "ExportFiles_Name,ExportFiles_Path", "ExportFiles_Segment='" + Convert.ToInt32(Session["usersegid"].ToString()) + "' and ExportFiles_Type='UCI' and ExportFiles_CreateUser='" + Session["userid"].ToString() + "' and ExportFiles_ID='" + id + "'");
        if (tmpdtpath.Rows.Count > 0)
        {
            idfilename = tmpdtpath.Rows[0][0].ToString();
            idfilepath = tmpdtpath.Rows[0][1].ToString();
        }
        DownloadFile();
    }

    /// <summary>
    /// Null becomes an empty string, and each single quote is doubled, so a'b becomes a''b.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value == null ? "" : value.Replace("'", "''");
    }

    private static bool IsInsideFolder(string folder, string path)
    {
        // Both paths are resolved with GetFullPath, and the base gets exactly one trailing
        // separator so that a sibling such as UCI2 does not match UCI. C:\x\UCI\..\a.txt resolves
        // to C:\x\a.txt and is rejected. The comparison ignores case.
        string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
    }

    protected void DownloadFile()
    {
        // idfilepath, such as ExportFiles/UCI/name, is resolved relative to the parent of the
        // page's folder.
        string path = Server.MapPath(@"..\" + idfilepath);

        System.IO.FileInfo file = new System.IO.FileInfo(path);

        // A missing file, or one that resolves outside ExportFiles, writes nothing, and the
        // postback renders the page normally.
        if (file.Exists && IsInsideFolder(Server.MapPath("../ExportFiles/"), file.FullName))
        {
            string[] fname;
            string s = file.Name;

            // FileInfo.Name holds no directory part, so the split returns the whole name as its
            // first element.
            fname = s.Split('\\');
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + fname[0]);
            Response.AddHeader("Content-Length", file.Length.ToString());
            Response.ContentType = "application/octet-stream";
            // Response.End stops page processing after the file is written, so nothing from the
            // page is appended to the download.
            Response.Flush();
            Response.WriteFile(file.FullName);
            Response.End();
        }
    }
}
