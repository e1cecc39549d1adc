using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Web;

namespace BusinessLogicLayer
{
    /// <summary>
    /// Generic Data Methods Of The Pages, Through The Connection And Provider Of Web.config
    /// </summary>
    public class GenericMethod
    {
        public enum WhichCall { Date, PreviousClients }

        /// <summary>
        /// Command On A New Connection Of Web.config
        /// </summary>
        internal static DbCommand NewCommand(string CommandText, CommandType Type)
        {
            ConnectionStringSettings oSetting = ConfigurationManager.ConnectionStrings["DBConnectionDefault"];
            DbConnection oConnection = DbProviderFactories.GetFactory(oSetting.ProviderName).CreateConnection();
            oConnection.ConnectionString = oSetting.ConnectionString;
            DbCommand oCommand = oConnection.CreateCommand();
            oCommand.CommandText = CommandText;
            oCommand.CommandType = Type;
            return oCommand;
        }

        internal static DbParameter AddParameter(DbCommand oCommand, string Name, object Value)
        {
            DbParameter oParameter = oCommand.CreateParameter();
            oParameter.ParameterName = Name;
            oParameter.Value = Value;
            oCommand.Parameters.Add(oParameter);
            return oParameter;
        }

        /// <summary>
        /// The '~' Separated Values As The Parameters @p0,@p1... Of The Command; Returns Their Names
        /// </summary>
        static string AddValues(DbCommand oCommand, string Values)
        {
            string[] aValues = Values.Split('~');
            string sParameters = "";
            for (int i = 0; i < aValues.Length; i++)
            {
                AddParameter(oCommand, "@p" + i, aValues[i]);
                sParameters += (i == 0 ? "@p" : ",@p") + i;
            }
            return sParameters;
        }

        /// <summary>
        /// Runs The Command; Each Result Set Is One Table
        /// </summary>
        internal static DataSet Fill(DbCommand oCommand)
        {
            DataSet dataSet = new DataSet();
            using (DbConnection oConnection = oCommand.Connection)
            {
                oConnection.Open();
                using (DbDataReader oReader = oCommand.ExecuteReader())
                {
                    while (!oReader.IsClosed)
                    {
                        DataTable dt = new DataTable();
                        dt.Load(oReader);
                        dataSet.Tables.Add(dt);
                    }
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Date : Server Date Into Session["serverdate"]; PreviousClients : Forget The Clients Chosen Before
        /// </summary>
        public void PageInitializer(WhichCall Call, string[] PageSelectedValue)
        {
            if (Call == WhichCall.Date)
                HttpContext.Current.Session["serverdate"] = GetDate();
            else
                HttpContext.Current.Session.Remove("Clients");
        }

        public DataTable GetDataTable(string Query)
        {
            return Fill(NewCommand(Query, CommandType.Text)).Tables[0];
        }

        public DataTable GetDataTable(string TableName, string FieldName, string WhereClause)
        {
            return GetDataTable("Select " + FieldName + " From " + TableName + " Where " + WhereClause);
        }

        public DateTime GetDate()
        {
            return Convert.ToDateTime(GetDataTable("Select getdate()").Rows[0][0]);
        }

        /// <summary>
        /// Server Date In Style 113 Of SQL Server : dd mon yyyy hh:mi:ss:mmm
        /// </summary>
        public string GetDate(int Style)
        {
            if (Style != 113)
                throw new NotSupportedException("Date style " + Style);
            return GetDate().ToString("dd MMM yyyy HH:mm:ss:fff");
        }

        /// <summary>
        /// The First NoOfFields Fields Of The First Row
        /// </summary>
        public string[] GetFieldValue1(string TableName, string FieldName, string WhereClause, int NoOfFields)
        {
            DataTable dt = GetDataTable(TableName, FieldName, WhereClause);
            string[] aValues = new string[NoOfFields];
            for (int i = 0; i < NoOfFields; i++)
                aValues[i] = dt.Rows[0][i].ToString();
            return aValues;
        }

        /// <summary>
        /// Query Of The Company's Clients Registered In The Segments Between The Dates, Matching @RequestLetter :
        /// The Text To Show And The Value "UCC~Name~PAN~Segment~InternalId~CLIENT"; Its Quotes Escaped As \'
        /// </summary>
        public string GetClient_SegmentFilterBetweenRegDate(string Company, string Segments, string FromDate, string ToDate)
        {
            string sQuery = "Select isnull(cnt_firstName,'')+' ['+cnt_UCC+']' as TextField,"
                + " cnt_UCC+'~'+isnull(cnt_firstName,'')+'~'+isnull(cnt_PAN,'')+'~'+exch_segmentName+'~'+cnt_internalId+'~CLIENT' as ValueField"
                + " From tbl_master_contact, tbl_master_contactExchange, tbl_master_companyExchange"
                + " Where crg_cntId=cnt_internalId and crg_exchId=exch_internalId and exch_compId='" + Company + "'"
                + " and exch_segmentName in (" + Segments + ") and crg_regDate between '" + FromDate + "' and '" + ToDate + "'"
                + " and (upper(cnt_UCC) like upper(@RequestLetter)+'%' or upper(cnt_firstName) like upper(@RequestLetter)+'%') Order By cnt_UCC";
            return sQuery.Replace("'", "\\'");
        }

        /// <summary>
        /// Scalar Function dbo.FunctionName With The '~' Separated Values As Its Parameters
        /// </summary>
        public int CallGeneric_ScalerFunction_Int(string FunctionName, string Values)
        {
            DbCommand oCommand = NewCommand("", CommandType.Text);
            oCommand.CommandText = "Select dbo." + FunctionName + "(" + AddValues(oCommand, Values) + ")";
            return Convert.ToInt32(Fill(oCommand).Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// Procedure With The '~' Separated Values As Its Parameters
        /// </summary>
        public void CallGeneric_StoreProcedure(string ProcedureName, string Values)
        {
            DbCommand oCommand = NewCommand(ProcedureName, CommandType.StoredProcedure);
            AddValues(oCommand, Values);
            Fill(oCommand);
        }

        /// <summary>
        /// EXEC Text Of The Procedure With Its Name And Value Pairs
        /// </summary>
        public string OldSpExecuteWriter(string[,] Params, string ProcedureName)
        {
            string sContent = "";
            for (int i = 0; i < Params.GetLength(0); i++)
                sContent += (i == 0 ? " " : ",") + "@" + Params[i, 0] + "=" + Params[i, 1];
            return "EXEC " + ProcedureName + sContent;
        }

        /// <summary>
        /// Writes The Text To The File, Its Path Relative To The Page's Folder
        /// </summary>
        public void WriteFile(string Text, string FileName, bool Append)
        {
            string sPath = Path.Combine(Path.GetDirectoryName(HttpContext.Current.Request.PhysicalPath), FileName);
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            using (StreamWriter oWriter = new StreamWriter(sPath, Append))
                oWriter.Write(Text);
        }
    }
}
