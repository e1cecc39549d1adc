/*
 * Turns parameters written as "Name|Type|Size|Value|Direction" strings either into EXEC text or
 * into a procedure call run through GenericMethod's NewCommand and Fill. Each string is split on
 * '|'. Both methods use the name (any leading '@' is stripped and one '@' is added) and the value
 * at index 3. Only Procedure_DataSet reads the type and the size, and neither method reads the
 * Direction field.
 */
using System;
using System.Data;
using System.Data.Common;

namespace BusinessLogicLayer
{
    /// <summary>
    /// Procedures Called With Parameters Given As "Name|Type|Size|Value|Direction" (Size -1 : No Limit)
    /// </summary>
    public class GenericStoreProcedure
    {
        public enum ParamDBType { VARCHAR, Datetime }
        //Out : The Value Goes Out To The Procedure
        public enum ParamType { Out }

        /// <summary>
        /// EXEC Text Of The Procedure With Its Parameters
        /// </summary>
        public string PrepareExecuteSpContent(string[] Param, string ProcedureName)
        {
            string sContent = "";
            foreach (string sParam in Param)
            {
                string[] aParam = sParam.Split('|');
                // Every value is quoted as text with its single quotes doubled, whatever its type:
                // "@Code|VARCHAR|10|O'Neil|Out" adds " @Code='O''Neil'".
                sContent += (sContent == "" ? " @" : ",@") + aParam[0].TrimStart('@') + "='" + aParam[3].Replace("'", "''") + "'";
            }
            return "EXEC " + ProcedureName + sContent;
        }

        public DataSet Procedure_DataSet(string[] Param, string ProcedureName)
        {
            DbCommand oCommand = GenericMethod.NewCommand(ProcedureName, CommandType.StoredProcedure);
            foreach (string sParam in Param)
            {
                string[] aParam = sParam.Split('|');
                DbParameter oParameter = GenericMethod.AddParameter(oCommand, "@" + aParam[0].TrimStart('@'), aParam[3]);
                // Only the exact text "Datetime" selects a date. Any other type, VARCHAR included,
                // becomes a string parameter.
                if (aParam[1] == ParamDBType.Datetime.ToString())
                {
                    oParameter.DbType = DbType.DateTime;
                    // Convert.ToDateTime parses under the current culture, so a value it can't
                    // read throws before the command runs.
                    oParameter.Value = Convert.ToDateTime(aParam[3]);
                }
                else
                {
                    oParameter.DbType = DbType.String;
                    // A size of "-1" leaves Size unset, and any other text must parse as an
                    // integer or Convert throws.
                    if (aParam[2] != "-1")
                        oParameter.Size = Convert.ToInt32(aParam[2]);
                }
            }
            // Fill opens the command's connection and disposes it afterwards, giving one table for
            // each result set.
            return GenericMethod.Fill(oCommand);
        }
    }
}
