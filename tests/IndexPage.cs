/*
 * Fetches the page with a GET when constructed, then each Click builds a form from the current
 * Html (hidden fields, the attribute boxes to check, the two text boxes and the button), posts it
 * to the same URL and replaces Html with the reply. Calls therefore chain, and TextBox, Attributes
 * and GridRows always parse the latest page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Tests
{
    // Index.aspx as a browser sees it: each click posts the form back, hidden fields and checked boxes included.
    class IndexPage
    {
        readonly string url = SkylineTests.Settings["IndexUrl"];
        public string Html;

        public IndexPage()
        {
            using (WebClient web = new WebClient())
                Html = web.DownloadString(url);
        }

        public string TextBox(string id)
        {
            // The input must list its type, value and name attributes in that order; when none
            // matches, the failed group's value is the empty string.
            return WebUtility.HtmlDecode(Regex.Match(Html, "<input type=\"text\" value=\"([^\"]*)\" name=\"" + id + "\"").Groups[1].Value);
        }

        public IndexPage Click(string button, string clientName, string tableName, params string[] checkedAttributes)
        {
            NameValueCollection form = new NameValueCollection();

            foreach (Match hidden in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);

            // A box is checked by the text of its label, and its own value attribute is what gets
            // posted under its name.
            foreach (Match box in Regex.Matches(Html, "name=\"(chkAttributes\\$\\d+)\" value=\"([^\"]*)\" /><label[^>]*>([^<]*)</label>"))
            {
                if (Array.IndexOf(checkedAttributes, box.Groups[3].Value) >= 0)
                    form[box.Groups[1].Value] = box.Groups[2].Value;
            }

            form["txtClientName"] = clientName;
            form["txtTableName"] = tableName;
            // ASP.NET tells which button was clicked by finding its name among the posted fields.
            form[button] = button;

            using (WebClient web = new WebClient())
                Html = Encoding.UTF8.GetString(web.UploadValues(url, form));

            return this;
        }

        public List<string> Attributes()
        {
            List<string> attributes = new List<string>();

            foreach (Match label in Regex.Matches(Html, "<label for=\"chkAttributes_\\d+\">([^<]*)</label>"))
                attributes.Add(label.Groups[1].Value);

            return attributes;
        }

        // the grid's rows as "index:value:value", sorted
        public List<string> GridRows()
        {
            List<string> rows = new List<string>();
            // The lazy match stops at the first closing table tag; with no grid on the page it
            // yields no rows.
            Match grid = Regex.Match(Html, "id=\"GridView1\".*?</table>", RegexOptions.Singleline);

            // Only rows made entirely of td cells match, so a header row of th cells is left out.
            foreach (Match row in Regex.Matches(grid.Value, "<tr>\\s*((?:<td>[^<]*</td>)+)\\s*</tr>"))
                rows.Add(Regex.Replace(row.Groups[1].Value, "</td><td>", ":").Replace("<td>", "").Replace("</td>", ""));

            rows.Sort(StringComparer.Ordinal);
            return rows;
        }
    }
}
