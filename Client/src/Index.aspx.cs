/*
 * Code-behind for the page that drives the Data helpers. Get Attributes fills the checkbox list
 * from GetAttributes, and Upload calls UploadDataToServer and discards its result. Query sends the
 * checked names to QueryData and binds the returned DataSet to the grid, with the two text boxes
 * feeding every call.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections;

using System.Data.SqlClient;

namespace Client
{    
    public partial class Index : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Defaults are set only on first load, so values typed before a postback survive it.
            if (!this.Page.IsPostBack)
            {
                txtClientName.Text = "SampleClient";
                txtTableName.Text = "Hotel_Data";
            }
        }

        protected void btnQuery_Click(object sender, EventArgs e)
        {
            bool isAnythingSelected = false;
            ArrayList arr = new ArrayList();

            foreach (System.Web.UI.WebControls.ListItem li in chkAttributes.Items)
            {
                if (li.Selected)
                {
                    arr.Add(li.Text);
                    isAnythingSelected = true;
                }
            }

            // With nothing checked the grid keeps its previous contents.
            if (isAnythingSelected)
            {
                GridView1.DataSource = Data.QueryData(txtClientName.Text, txtTableName.Text, arr);
                GridView1.DataBind();
            }
        }

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            Data.UploadDataToServer(txtClientName.Text, txtTableName.Text);
        }

        protected void btnGetAttributes_Click(object sender, EventArgs e)
        {
            DataSet ds = Data.GetAttributes(txtClientName.Text, txtTableName.Text);
            chkAttributes.Items.Clear();

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // The item text is the property name that QueryData later receives; the value is
                // only the row position.
                System.Web.UI.WebControls.ListItem li = new System.Web.UI.WebControls.ListItem(ds.Tables[0].Rows[i]["PROPERTY_NAME"].ToString(), i.ToString());
                chkAttributes.Items.Add(li);
            }
        }
    }
}
