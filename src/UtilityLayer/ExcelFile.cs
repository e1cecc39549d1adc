/*
 * Sends a DataTable to the browser as an .xls download: the markup is built in a StringBuilder and
 * then written as the whole response, which is ended. Header and footer tables supply only their
 * first column, one row each.
 */
using System.Data;
using System.Text;
using System.Web;

namespace UtilityLayer
{
    public class ExcelFile
    {
        /// <summary>
        /// Sends The Table As An .xls Attachment (An HTML Table, Which Excel Opens) : The Header Rows,
        /// The Table With Its Column Names, The Footer Rows. A -1 Is Marked Red.
        /// </summary>
        public void ExportToExcelforCustomQuery(DataTable Table, string FileName, DataTable Header, DataTable Footer)
        {
            StringBuilder sb = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><table border=\"1\">");
            // Header and footer rows span every column of Table with colspan, so Table's column
            // count sets their width.
            foreach (DataRow dr in Header.Rows)
                sb.Append("<tr><td colspan=\"" + Table.Columns.Count + "\"><b>" + HttpUtility.HtmlEncode(dr[0]) + "</b></td></tr>");
            sb.Append("<tr>");
            foreach (DataColumn dc in Table.Columns)
                sb.Append("<th>" + HttpUtility.HtmlEncode(dc.ColumnName) + "</th>");
            sb.Append("</tr>");
            foreach (DataRow dr in Table.Rows)
            {
                sb.Append("<tr>");
                // The red mark compares the value's text, so an integer -1 and a string "-1" both
                // match, while -1.0 or " -1" do not.
                foreach (object oValue in dr.ItemArray)
                    sb.Append((oValue.ToString() == "-1" ? "<td style=\"color:red\">" : "<td>") + HttpUtility.HtmlEncode(oValue) + "</td>");
                sb.Append("</tr>");
            }
            foreach (DataRow dr in Footer.Rows)
                sb.Append("<tr><td colspan=\"" + Table.Columns.Count + "\">" + HttpUtility.HtmlEncode(dr[0]) + "</td></tr>");
            sb.Append("</table></body></html>");

            HttpResponse oResponse = HttpContext.Current.Response;
            // Clear drops any output already buffered, such as page markup, so that only the table
            // is sent.
            oResponse.Clear();
            oResponse.ContentType = "application/vnd.ms-excel";
            // ".xls" is appended to FileName, and the attachment disposition makes browsers save
            // the file rather than show it.
            oResponse.AddHeader("Content-Disposition", "attachment;filename=\"" + FileName + ".xls\"");
            oResponse.Write(sb.ToString());
            // End stops the request after the write; in ASP.NET it raises ThreadAbortException, so
            // code after this call in the caller does not run.
            oResponse.End();
        }
    }
}
