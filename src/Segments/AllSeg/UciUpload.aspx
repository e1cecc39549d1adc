<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="UciUpload.aspx.cs" Inherits="Segments_AllSeg_UciUpload" %>
<%@ Register Assembly="Stubs" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="Stubs" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<html>
<head>
<title>UCI Upload</title>
<script type="text/javascript">
var ClientQuery = '';
function Show(id, show) { document.getElementById(id).style.display = show ? '' : 'none'; }
function SignOff() { window.location.href = '../../SignIn.axd'; }
// The client search shows for selected clients only
function Page_Load() { Show('divClients', document.getElementById('RblClient_1').checked); }
function spanshowhide(s) { Show('spanBse', s == 'show'); }
function accounttypehowhide(s) { Show('divAccountType', s == 'show'); }
function Reset() {
    document.getElementById('B_Total').innerHTML = document.getElementById('B_Success').innerHTML = '';
    document.getElementById('B_Error').innerHTML = document.getElementById('B_Filename').innerHTML = '';
}
function CallServerNow(arg) { __theFormPostData = ''; WebForm_InitCallback(); CallServer(arg, ''); }
function ReceiveServerData(rValue) {
    if (rValue.indexOf('AjaxQuery@') == 0) ClientQuery = rValue.substring(10);
    if (rValue.indexOf('Client@') == 0) document.getElementById('HDNClient').value = rValue.substring(7);
}
// The clients that the query finds for the letters typed
function SearchClients() {
    var x = new XMLHttpRequest();
    x.open('POST', 'ClientSearch.ashx', true);
    x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    x.onload = function () {
        var lst = document.getElementById('lstMatches'), rows = x.responseText.split('\n');
        lst.options.length = 0;
        for (var i = 0; i < rows.length; i++)
            if (rows[i] != '') lst.options.add(new Option(rows[i].split('!')[1], rows[i]));
    };
    x.send('query=' + encodeURIComponent(ClientQuery) + '&letters=' + encodeURIComponent(document.getElementById('txtSelectionID').value));
}
function AddClient(o) { document.getElementById('lstSelection').options.add(new Option(o.text, o.value)); }
function SendClients() {
    var lst = document.getElementById('lstSelection'), list = [];
    for (var i = 0; i < lst.options.length; i++) list.push(lst.options[i].value);
    CallServerNow(list.join('^'));
}
function CbpSuggestISIN_EndCallback(s, e) {
    if (s.cpall == 'norecord') alert('No Record Found.');
    else if (s.cpall == 'error') alert('There was an error. No file was generated.');
    else {
        document.getElementById('B_Total').innerHTML = s.cpall;
        document.getElementById('B_Success').innerHTML = s.cpsuccess;
        document.getElementById('B_Error').innerHTML = s.cpfail;
        document.getElementById('B_Filename').innerHTML = s.cpfile;
    }
}
</script>
</head>
<body>
<form id="form1" runat="server">
<p>From <dxe:ASPxDateEdit ID="dtDate" runat="server" /> To <dxe:ASPxDateEdit ID="dtToDate" runat="server" /> (yyyy-mm-dd)</p>
<div id="divAccountType">Account type
    <dxe:ASPxComboBox ID="ddlAccountTypebse" runat="server">
        <asp:ListItem Value="N" Text="New" /><asp:ListItem Value="M" Text="Modify" />
    </dxe:ASPxComboBox>
    <span id="spanBse">(BSE: the file is named with the account type and batch)</span>
</div>
<p>Batch <asp:TextBox ID="txtBatch" runat="server" /> Next batch: <span id="AvlBatchtxt" runat="server"></span></p>
<p><dxe:ASPxCheckBox ID="CbMdfyMblEml" runat="server" Text="Modify mobile/e-mail only" />
    <dxe:ASPxCheckBox ID="CbMdfAdh" runat="server" Text="Modify Aadhaar only" />
    <dxe:ASPxCheckBox ID="CbMdfAdd" runat="server" Text="Modify address only" /></p>
<dxe:ASPxRadioButtonList ID="RblClient" runat="server" RepeatDirection="Horizontal" onclick="Page_Load()">
    <asp:ListItem Value="A" Text="All clients" Selected="True" /><asp:ListItem Value="S" Text="Selected clients" />
</dxe:ASPxRadioButtonList>
<div id="divClients">
    Search <asp:TextBox ID="txtSelectionID" runat="server" autocomplete="off"
        onfocus="CallServerNow('CallAjax-Client@' + document.getElementById('dtDate').value + '@' + document.getElementById('dtToDate').value)"
        onkeyup="SearchClients()" />
    <select id="lstMatches" size="5" onclick="if (this.selectedIndex >= 0) AddClient(this.options[this.selectedIndex])"></select>
    Chosen <asp:ListBox ID="lstSelection" runat="server" Rows="5" />
    <input type="button" id="btnSendClients" value="Use these clients" onclick="SendClients()" />
    <asp:HiddenField ID="HDNClient" runat="server" />
</div>
<p><dxe:ASPxButton ID="BtnShow" runat="server" Text="Generate" OnClientClick="Reset(); CbpSuggestISIN.PerformCallback('Generate'); return false;" />
    <dxe:ASPxButton ID="btndownload" runat="server" Text="Download" OnClientClick="document.getElementById('BtnForExportEvent').click(); return false;" />
    <dxe:ASPxButton ID="btnexcell" runat="server" Text="Excel" OnClientClick="document.getElementById('BtnForExportEvent1').click(); return false;" /></p>
<dxcp:ASPxCallbackPanel ID="CbpSuggestISIN" runat="server" ClientInstanceName="CbpSuggestISIN" EndCallback="CbpSuggestISIN_EndCallback" OnCallback="CbpSuggestISIN_Callback">
    Total: <b id="B_Total" runat="server"></b> Success: <b id="B_Success" runat="server"></b>
    Errors: <b id="B_Error" runat="server"></b> File: <b id="B_Filename" runat="server"></b>
</dxcp:ASPxCallbackPanel>
<div style="display:none">
    <asp:Button ID="BtnForExportEvent" runat="server" OnClick="cmbExport_SelectedIndexChanged" />
    <asp:Button ID="BtnForExportEvent1" runat="server" OnClick="cmbExport1_SelectedIndexChanged" />
</div>
</form>
</body>
</html>
