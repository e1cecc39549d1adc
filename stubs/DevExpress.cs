// DevExpress stand-ins: no registry serves DevExpress's ASP.NET controls. Each control derives from the
// nearest System.Web control and adds only what the page and its markup use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxClasses
{
    public class CallbackEventArgsBase : EventArgs
    {
        public CallbackEventArgsBase(string parameter) { Parameter = parameter; }
        public string Parameter { get; private set; }
    }
}

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxComboBox : DropDownList
    {
        public object Value { get { return SelectedValue; } }
    }

    public class ASPxCheckBox : CheckBox { }

    public class ASPxLabel : Label { }

    public class ASPxRadioButtonList : RadioButtonList { }

    public class ASPxButton : Button { }

    // The date is written and read as yyyy-MM-dd
    public class ASPxDateEdit : TextBox
    {
        public DateTime Date
        {
            get { return DateTime.ParseExact(Text, "yyyy-MM-dd", CultureInfo.InvariantCulture); }
            set { Text = value.ToString("yyyy-MM-dd"); }
        }
        public object Value { get { return Date; } }
    }
}

namespace DevExpress.Web.ASPxPopupControl
{
    public class ASPxPopupControl : Panel { }
}

namespace DevExpress.Web.ASPxCallbackPanel
{
    // The client object named ClientInstanceName has PerformCallback(arg), which goes through ASP.NET's client
    // callback with the form as it is then; the server raises Callback and answers with JSProperties, which the client sets on its object
    // before it calls the client function named EndCallback as (panel, e).
    public class ASPxCallbackPanel : Panel, ICallbackEventHandler
    {
        Dictionary<string, object> jsProperties = new Dictionary<string, object>();
        public Dictionary<string, object> JSProperties { get { return jsProperties; } }
        public string ClientInstanceName { get; set; }
        public string EndCallback { get; set; }
        public event EventHandler<DevExpress.Web.ASPxClasses.CallbackEventArgsBase> Callback;

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            if (Callback != null)
                Callback(this, new DevExpress.Web.ASPxClasses.CallbackEventArgsBase(eventArgument));
        }

        string ICallbackEventHandler.GetCallbackResult()
        {
            return new JavaScriptSerializer().Serialize(jsProperties);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            string onResult = "function (result) { var s = window['" + ClientInstanceName + "'], p = JSON.parse(result); for (var k in p) s[k] = p[k]; " + EndCallback + "(s, {}); }";
            writer.Write("<script type=\"text/javascript\">var " + ClientInstanceName + " = { PerformCallback: function (arg) { __theFormPostData = ''; WebForm_InitCallback(); "
                + Page.ClientScript.GetCallbackEventReference(this, "arg", onResult, "null") + "; } };</script>");
        }
    }
}
