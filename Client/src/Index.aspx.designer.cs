namespace Client {
    
    public partial class Index {
        
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        protected global::System.Web.UI.WebControls.TextBox txtClientName;
        
        protected global::System.Web.UI.WebControls.TextBox txtTableName;
        
        protected global::System.Web.UI.WebControls.Button btnGetAttributes;
        
        protected global::System.Web.UI.WebControls.Button btnUpload;
        
        protected global::System.Web.UI.WebControls.CheckBoxList chkAttributes;
        
        protected global::System.Web.UI.WebControls.Button btnQuery;
        
        protected global::System.Web.UI.WebControls.Label lblNumObj;
        
        protected global::System.Web.UI.WebControls.GridView GridView1;
        
        protected global::System.Web.UI.WebControls.Label lblTest;
    }
}
