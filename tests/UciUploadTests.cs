/*
 * Drives the running site over HTTP as a browser would. It signs in through SignIn.axd, posts back
 * the page's form (including ASP.NET client callbacks), and then checks the markup, the callback
 * answers, the UCI files written under src/Segments/ExportFiles/UCI, and the rows in PostgreSQL.
 * xUnit creates a new instance for each test, but the static seeded flag lets only the first one
 * insert the shared contacts. Tests also leave batches and settings behind that later tests can
 * see, which is one reason parallel running is turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Uses the site over HTTP as a browser does (run.sh test starts it on $SITE); company TST, segments 11 to 14
public class UciUploadTests
{
    static readonly string Site = Environment.GetEnvironmentVariable("SITE") ?? "http://127.0.0.1:8080";
    /// <summary>
    /// Four levels above the test binary's folder is taken as the repository root, from which the
    /// UCI files and the ServerDebugging folder are read.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");
    static bool seeded;

    /// <summary>
    /// Each test instance has its own cookie container, so the session that SignIn creates belongs
    /// to that instance alone.
    /// </summary>
    HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromMinutes(3) };
    string page;

    public UciUploadTests()
    {
        // Without this flag, every test instance would insert the same rows again.
        if (seeded)
            return;
        // TS1, TS2 and TS3 are registered today in segments 11 to 13, and TS3 has no PAN. TS4 is
        // registered in segment 11 ten days back, outside today's range. Segment 14 has no
        // clients.
        Sql(@"insert into tbl_master_contact values ('TSU1', null, 'Tara', null, 'Iyer', null, null, null, null, null),
              ('TS1', 'T001', 'Anil', null, 'Das', 'AAAAA1111A', '9000000001', 'anil@example.com', '111111111111', 'Pune'),
              ('TS2', 'T002', 'Bina', null, 'Sen', 'BBBBB2222B', '9000000002', 'bina@example.com', '222222222222', 'Goa'),
              ('TS3', 'T003', 'Chetan', null, 'Roy', null, '9000000003', 'chetan@example.com', '333333333333', 'Agra'),
              ('TS4', 'T004', 'Dev', null, 'Pal', 'DDDDD4444D', '9000000004', 'dev@example.com', '444444444444', 'Ooty');
              insert into tbl_master_user values (91, 'tara', 'TSU1');
              insert into tbl_master_companyExchange values (11, 'TST', 'NSE - CM', 'N11'), (12, 'TST', 'BSE - CM', 'B12'),
                  (13, 'TST', 'MCX - COMM', 'M13'), (14, 'TST', 'NSE - CM', 'N14');
              insert into tbl_master_contactExchange select c, s, current_date from unnest(array['TS1', 'TS2', 'TS3']) c, unnest(array[11, 12, 13]) s;
              insert into tbl_master_contactExchange values ('TS4', 11, current_date - 10);");
        seeded = true;
    }

    static object Sql(string sql)
    {
        using (var connection = new NpgsqlConnection("Host=127.0.0.1;Database=uci;Username=uci;Password=uci"))
        {
            connection.Open();
            // Returns the first column of the first row, or null when the statement gives no rows,
            // as the inserts do.
            return new NpgsqlCommand(sql, connection).ExecuteScalar();
        }
    }

    void SignIn(string segment, int segmentId)
    {
        // The handler copies the query values into the session and redirects to UciUpload.aspx.
        // HttpClient follows the redirect, so page holds that page's markup, whose hidden fields
        // Post reuses.
        page = client.GetStringAsync(Site + "/SignIn.axd?userid=91&LastCompany=TST&Segmentname=" + segment + "&UserSegID=" + segmentId).Result;
    }

    // A postback of the page's form as the browser sends it, with the fields given
    HttpResponseMessage Post(params string[] fields)
    {
        // The regex expects the attributes in the order type, name, id, value.
        var form = Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        // These defaults are sent with every postback: both dates set to today, account type N and
        // client choice A. The fields passed in override them.
        form["dtDate"] = form["dtToDate"] = Today;
        form["ddlAccountTypebse"] = "N";
        form["RblClient"] = "A";
        // Fields come as a flat list of names and values, so Post("a", "1", "b", "2") sets a=1 and
        // b=2.
        for (int i = 0; i < fields.Length; i += 2)
            form[fields[i]] = fields[i + 1];
        var response = client.PostAsync(Site + "/Segments/AllSeg/UciUpload.aspx", new FormUrlEncodedContent(form)).Result;
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return response;
    }

    string Callback(string id, string parameter, params string[] fields)
    {
        string answer = Post(fields.Concat(new[] { "__CALLBACKID", id, "__CALLBACKPARAM", parameter }).ToArray()).Content.ReadAsStringAsync().Result;
        // An answer is taken as successful only when it starts with "0|", and the text after that
        // prefix is returned.
        Assert.StartsWith("0|", answer);
        return answer.Substring(2);
    }

    string Generate(string batch, params string[] fields)
    {
        // The batch goes into txtBatch and appears in the file name, so batch 21 gives a file
        // ending in ".T21".
        return Callback("CbpSuggestISIN", "Generate", fields.Concat(new[] { "txtBatch", batch }).ToArray());
    }

    static string UciFile(string name)
    {
        return File.ReadAllText(Path.Combine(Root, "src/Segments/ExportFiles/UCI", name));
    }

    [Fact]
    public void OpenPage_ShowsTodayAccountTypeAndNextBatch()
    {
        SignIn("NSE-CM", 14);
        // Both date inputs must carry today's date, and this regex expects value before name in
        // the rendered markup.
        Assert.Equal(2, Regex.Matches(page, "value=\"" + Today + "\" name=\"dt(To)?Date\"").Count);
        Assert.Contains("accounttypehowhide('show')", page);
        Assert.Contains("spanshowhide('hide')", page);
        Assert.Contains("<span id=\"AvlBatchtxt\">1</span>", page);

        // Batch 3 is dated today and batch 7 yesterday, and the page offers 4, not 8, so only
        // today's batches count.
        Sql("insert into Trans_ExportFiles (ExportFiles_Segment, ExportFiles_Type, ExportFiles_BatchNumber, ExportFiles_CreateDateTime) values (14, 'UCI', 3, current_date), (14, 'UCI', 7, current_date - 1)");
        SignIn("NSE-CM", 14);
        Assert.Contains("<span id=\"AvlBatchtxt\">4</span>", page);
    }

    [Fact]
    public void OpenPage_ShowsThePartsOfTheSegment()
    {
        SignIn("BSE-CM", 12);
        // BSE-CM shows both the span and the account type, MCX-COMM hides both, and NSE-CM shows
        // only the account type.
        Assert.Contains("spanshowhide('show')", page);
        Assert.Contains("accounttypehowhide('show')", page);
        SignIn("MCX-COMM", 13);
        Assert.Contains("spanshowhide('hide')", page);
        Assert.Contains("accounttypehowhide('hide')", page);
    }

    [Fact]
    public void Generate_Nse_WritesTheFileOfTheGoodClientsAndTotals()
    {
        SignIn("NSE-CM", 11);
        string name = "UCI_" + DateTime.Now.ToString("yyyyMMdd") + ".T21";
        // TS1 to TS3 are in segment 11 today and TS3 lacks a PAN, which gives 3 tried, 2 written
        // and 1 failed. TS4 falls outside the default dates.
        Assert.Equal("{\"cpall\":\"3\",\"cpsuccess\":\"2\",\"cpfail\":\"1\",\"cpfile\":\"" + name + "\"}", Generate("21"));
        // The header holds 10, M, the segment code N11, today as ddMMyyyy, batch 21 and the record
        // count 2, followed by one row for each good client.
        Assert.Equal("10|M|N11|" + DateTime.Now.ToString("ddMMyyyy") + "|21|2\n"
            + "N|T001|Anil Das|AAAAA1111A|9000000001|anil@example.com|111111111111|Pune\n"
            + "N|T002|Bina Sen|BBBBB2222B|9000000002|bina@example.com|222222222222|Goa\n", UciFile(name).Replace("\r", ""));
    }

    [Fact]
    public void Generate_ShapesTheFileForEachExchange()
    {
        SignIn("BSE-CM", 12);
        Generate("22");
        Assert.Equal("N|T001|Anil Das|AAAAA1111A|9000000001|anil@example.com|111111111111|Pune\n"
            + "N|T002|Bina Sen|BBBBB2222B|9000000002|bina@example.com|222222222222|Goa\n",
            UciFile("UCI_" + DateTime.Now.ToString("yyyyMMdd") + "_N22.txt").Replace("\r", ""));
        // With CbMdfyMblEml ticked, BSE writes a NOME file for B12 whose rows end after the email.
        string nome = "NOME" + DateTime.Now.ToString("ddMMyy") + ".B12";
        Assert.Contains("\"cpfile\":\"" + nome + "\"", Generate("22", "CbMdfyMblEml", "on"));
        Assert.StartsWith("N|T001|Anil Das|AAAAA1111A|9000000001|anil@example.com\n", UciFile(nome).Replace("\r", ""));

        SignIn("MCX-COMM", 13);
        // GS_DEBUGSTATE set to 1 for segment 13 leads to the expectation, checked below, that the
        // EXEC text of UCIUPLOAD is written under ExportFiles/ServerDebugging.
        Sql("insert into tbl_master_GlobalSettings values (13, 'GS_DEBUGSTATE', 1)");
        string name = "MCX_" + DateTime.Now.ToString("ddMMyyyy") + "_UCCM13.M23";
        Assert.Contains("\"cpfile\":\"" + name + "\"", Generate("23", "CbMdfAdd", "on"));
        // The MCX file is comma separated, and each of its rows holds only code, name, PAN and
        // city.
        Assert.StartsWith("10,M,M13," + DateTime.Now.ToString("ddMMyyyy") + ",23,2\nT001,Anil Das,AAAAA1111A,Pune\n", UciFile(name).Replace("\r", ""));
        Assert.Contains(Directory.GetFiles(Path.Combine(Root, "ExportFiles/ServerDebugging")).Select(File.ReadAllText),
            t => t.Contains("EXEC UCIUPLOAD @Segmentname='MCX - COMM'"));
    }

    [Fact]
    public void Generate_NoClientInRange_SaysNoFile()
    {
        SignIn("NSE-CM", 11);
        // No client was registered in early 2001, so every count is 0 and cpfile carries the
        // message instead of a file name.
        Assert.Contains("\"cpall\":\"0\",\"cpsuccess\":\"0\",\"cpfail\":\"0\",\"cpfile\":\"NO File Generated For Upload.\"",
            Generate("24", "dtDate", "2001-01-01", "dtToDate", "2001-01-02"));
    }

    [Fact]
    public void Download_SendsTheFileAndRecordsTheBatch()
    {
        SignIn("BSE-CM", 12);
        string name = "UCI_" + DateTime.Now.ToString("yyyyMMdd") + "_N25.txt";
        Generate("25");
        // Naming the button in the form data makes ASP.NET raise its click, and the response is
        // the file that Generate wrote.
        var response = Post("BtnForExportEvent", "", "txtBatch", "25");
        Assert.Equal(name, response.Content.Headers.ContentDisposition.FileName);
        Assert.Equal(UciFile(name), response.Content.ReadAsStringAsync().Result);
        // The download records segment, type, batch, relative path, user 91 and today's date, so
        // the next sign-in offers batch 26.
        Assert.Equal("12 UCI 25 ExportFiles/UCI/" + name + " 91 " + Today, Sql("select concat_ws(' ', ExportFiles_Segment, ExportFiles_Type, ExportFiles_BatchNumber,"
            + " ExportFiles_Path, ExportFiles_CreateUser, ExportFiles_CreateDateTime::date) from Trans_ExportFiles where ExportFiles_Name = '" + name + "'"));
        SignIn("BSE-CM", 12);
        Assert.Contains("<span id=\"AvlBatchtxt\">26</span>", page);
    }

    [Fact]
    public void Excel_ExportsTheClientsThatLackMandatoryData()
    {
        SignIn("NSE-CM", 11);
        var response = Post("BtnForExportEvent1", "");
        // The name is the fixed prefix, today as ddMMMyyyy and nine more digits, with ".xls" at
        // the end.
        Assert.Matches("^MisMatched UCC Records_" + DateTime.Now.ToString("ddMMMyyyy") + "\\d{9}\\.xls$",
            response.Content.Headers.ContentDisposition.FileName);
        string excel = response.Content.ReadAsStringAsync().Result;
        Assert.Contains("UCC Generated By Tara  Iyer[tara]", excel);
        // T003 lacks a PAN, so its -1 cell is red. T001 has every field and doesn't appear at all.
        Assert.Contains("<td>T003</td><td>Chetan Roy</td><td style=\"color:red\">-1</td>", excel);
        Assert.DoesNotContain("T001", excel);
        Assert.Contains("* * *  End * * *", excel);
    }

    [Fact]
    public void SelectedClients_AreFoundChosenAndGenerated()
    {
        SignIn("NSE-CM", 11);
        // The answer is "AjaxQuery@" (10 characters) followed by the query, which is posted to
        // ClientSearch.ashx with the letter "t". Every seeded UCC starts with T, but TS4 falls
        // outside the dates.
        string answer = Callback("__Page", "CallAjax-Client@" + Today + "@" + Today);
        Assert.StartsWith("AjaxQuery@", answer);
        string found = client.PostAsync(Site + "/Segments/AllSeg/ClientSearch.ashx", new FormUrlEncodedContent(new Dictionary<string, string> {
            { "query", answer.Substring(10) }, { "letters", "t" } })).Result.Content.ReadAsStringAsync().Result;
        string[] rows = found.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "T001", "T002", "T003" }, rows.Select(r => r.Split('~')[0]));

        // Rows 0 and 2, joined by '^', come back as "Client@" with their internal ids quoted:
        // 'TS1','TS3'.
        Assert.Equal("Client@'TS1','TS3'", Callback("__Page", rows[0] + "^" + rows[2]));
        string name = "UCI_" + DateTime.Now.ToString("yyyyMMdd") + ".T27";
        // RblClient S limits generation to the ids in HDNClient, which gives 2 tried and 1 failed
        // (TS3), while TS2 is left out of the file.
        Assert.Contains("\"cpall\":\"2\",\"cpsuccess\":\"1\",\"cpfail\":\"1\"", Generate("27", "RblClient", "S", "HDNClient", "'TS1','TS3'"));
        Assert.DoesNotContain("T002", UciFile(name));
        Assert.Contains("T001", UciFile(name));
    }
}
