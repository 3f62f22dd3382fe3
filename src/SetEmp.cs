/*
 * Maintains the employee table on a page with a search list and a FormView detail view. Search
 * builds a LIKE filter from four fields; New opens the form in insert mode; after an insert or
 * delete, the page redirects back to a fresh list. A delete is cancelled when any inquiry still
 * names the employee as designer or salesperson, and the error label is shown. Page_Load hides
 * that label on every request, so it appears only on the request where the delete was refused.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;

namespace InquiryManager
{
    public class SetEmp : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected LinkButton LinkButtonDefault;
        protected LinkButton LinkButtonSetEmp;
        protected MultiView MultiView1;
        protected View View1;
        protected TextBox TextBoxEmpID;
        protected TextBox TextBoxEmpName;
        protected DropDownList DropDownListEmpDepertment;
        protected TextBox TextBoxMemo;
        protected Button ButtonSearch;
        protected Button ButtonNew;
        protected GridView GridView1;
        protected SqlDataSource sdsEmp1;
        protected SqlDataSource sdsEmpDepertment;
        protected View View2;
        protected FormView FormView1;
        protected SqlDataSource sdsEmp2;
        protected SqlDataSource sdsEmpUsed;
        protected Label LabelErrorMessage;

        protected void GridView1_SelectedIndexChanging(object sender, GridViewSelectEventArgs e)
        {
            MultiView1.ActiveViewIndex = 1;
        }

        /// <summary>
        /// Each field is matched as a substring with LIKE. An empty field gives '%%', and ISNULL
        /// turns NULL columns into empty text, so empty fields filter nothing. Results are ordered
        /// by department, then name.
        /// </summary>
        protected void ButtonSearch_Click(object sender, EventArgs e)
        {
            sdsEmp1.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] WHERE ISNULL([EmpID], '') LIKE '%{0}%' AND ISNULL([EmpName],'') LIKE '%{1}%' AND ISNULL([EmpDepertment],'') LIKE '%{2}%' AND ISNULL([Memo],'') LIKE '%{3}%' ORDER BY [EmpDepertment], [EmpName]"
                , TextBoxEmpID.Text.Replace("'", "''")
                , TextBoxEmpName.Text.Replace("'", "''")
                , DropDownListEmpDepertment.SelectedValue.Replace("'", "''")
                , TextBoxMemo.Text.Replace("'", "''"));
        }

        protected void ButtonNew_Click(object sender, EventArgs e)
        {
            MultiView1.ActiveViewIndex = 1;
            // Unlike the inquiry page, a new employee is entered in Insert mode and saved only
            // when the form is submitted.
            FormView1.ChangeMode(FormViewMode.Insert);
        }

        protected void InsertCancelButton_Click(object sender, EventArgs e)
        {
            MultiView1.ActiveViewIndex = 0;
        }

        protected void LinkButtonGoList_Click(object sender, EventArgs e)
        {
            MultiView1.ActiveViewIndex = 0;
            Response.Redirect("SetEmp.aspx");
        }

        protected void FormView1_ItemInserted(object sender, FormViewInsertedEventArgs e)
        {
            MultiView1.ActiveViewIndex = 0;
            Response.Redirect("SetEmp.aspx");
        }

        protected void FormView1_ItemDeleted(object sender, FormViewDeletedEventArgs e)
        {
            MultiView1.ActiveViewIndex = 0;
            Response.Redirect("SetEmp.aspx");
        }

        /// <summary>
        /// e.Keys[0] is the FormView's first data key, which is passed as the employee ID. Any
        /// matching inquiry row, in either the designer or salesperson column, cancels the delete,
        /// and the error label is shown.
        /// </summary>
        protected void FormView1_ItemDeleting(object sender, FormViewDeleteEventArgs e)
        {
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
            {
                con.Open();
                SqlCommand cmd = new SqlCommand("SELECT * FROM [TableInquiry] WHERE [DesignerID] = @EmpID OR [SalespersonID] = @EmpID", con);
                cmd.Parameters.AddWithValue("@EmpID", Convert.ToString(e.Keys[0]));
                cmd.CommandType = CommandType.Text;
                if (cmd.ExecuteReader().HasRows)
                {
                    LabelErrorMessage.Visible = true;
                    e.Cancel = true;
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            LabelErrorMessage.Visible = false;
        }
    }
}
