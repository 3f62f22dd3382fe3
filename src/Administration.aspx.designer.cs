namespace InquiryManager
{
    public partial class Administration
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.LinkButton LinkButtonDefault;

        protected global::System.Web.UI.WebControls.LinkButton LinkButtonSetEmp;

        protected global::System.Web.UI.WebControls.Button ButtonInquiryExport;

        protected global::System.Web.UI.WebControls.FileUpload FileUploadInquiry;

        protected global::System.Web.UI.WebControls.Button ButtonInquiryImport;

        protected global::System.Web.UI.WebControls.Button ButtonInquiryClear;

        protected global::System.Web.UI.WebControls.SqlDataSource sdsInquiry;

        protected global::System.Web.UI.WebControls.Button ButtonEmpExport;

        protected global::System.Web.UI.WebControls.FileUpload FileUploadEmp;

        protected global::System.Web.UI.WebControls.Button ButtonEmpImport;

        protected global::System.Web.UI.WebControls.Button ButtonEmpClear;

        protected global::System.Web.UI.WebControls.SqlDataSource sdsEmp;

        protected global::System.Web.UI.WebControls.Label LabelInfo;
    }
}
