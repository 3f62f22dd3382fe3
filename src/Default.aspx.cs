/*
 * Runs an inquiry tracking page with two views: a search list of inquiries and a detail form for
 * one inquiry. The search list's SQL is rebuilt in code from the filter controls by Search() on
 * the first load, on every search, and on each sort or page change. Each department drop-down
 * rewrites the select command of the matching name list, so the name choices follow the chosen
 * department. Two cookies carry state between visits: one holds the designer filter for the list,
 * and one holds the designer preset for newly created inquiries. A new inquiry is first created by
 * a stored procedure and then opened in edit mode, so saving it is an update rather than an
 * insert.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Text;

namespace InquiryManager
{
    public class _Default : System.Web.UI.Page
    {
        /// <summary>
        /// Holds the designer last saved on an inquiry; ButtonNew_Click reads it to preset the
        /// designer of the next new inquiry, and sdsInquiry2_Updating writes it on each save.
        /// </summary>
        private const string DESIGNER_ID_INSERT_COOKIE = "designer_id_insert";
        /// <summary>
        /// Holds the designer last used as a search filter; it is restored into the designer filter
        /// list on a fresh page load.
        /// </summary>
        private const string DESIGNER_ID_SELECT_COOKIE = "designer_id_select";

        protected HtmlForm form1;
        protected AjaxControlToolkit.ToolkitScriptManager ToolkitScriptManager1;
        protected LinkButton LinkButtonDefault;
        protected LinkButton LinkButtonSetEmp;
        /// <summary>
        /// View index 0 is the search list (View1) and index 1 is the single-inquiry form (View2);
        /// the handlers below switch between them by index.
        /// </summary>
        protected MultiView MultiView1;
        protected View View1;
        protected TextBox TextBoxInquiryID1;
        protected CompareValidator CompareValidatorInquiryID;
        protected TextBox TextBoxEstimateNo1;
        protected DropDownList DropDownListDesignerDepertment1;
        protected DropDownList DropDownListDesignerName1;
        protected DropDownList DropDownListSalespersonDepertment1;
        protected DropDownList DropDownListSalespersonName1;
        protected TextBox TextBoxResponseTimeLimitBegin1;
        protected AjaxControlToolkit.TextBoxWatermarkExtender TextBoxResponseTimeLimitBegin1_TextBoxWatermarkExtender;
        protected TextBox TextBoxResponseTimeLimitEnd1;
        protected CustomValidator CustomValidatorResponseTimeLimitBegin;
        protected CustomValidator CustomValidatorResponseTimeLimitEnd;
        protected AjaxControlToolkit.TextBoxWatermarkExtender TextBoxResponseTimeLimitEnd1_TextBoxWatermarkExtender;
        protected DropDownList DropDownListResponseStatus;
        protected TextBox TextBoxCustomer1;
        protected TextBox TextBoxMachineType1;
        protected TextBox TextBoxInquiryResult1;
        protected TextBox TextBoxRequestResponseMemo;
        protected Button ButtonSearch;
        protected Button ButtonClear;
        protected Button ButtonNew;
        protected GridView GridView1;
        protected Label LabelNumRows;
        protected SqlDataSource sdsInquiry1;
        protected SqlDataSource sdsDesignerDepertment1;
        protected SqlDataSource sdsDesignerName1;
        protected SqlDataSource sdsSalespersonDepertment1;
        protected SqlDataSource sdsSalespersonName1;
        protected View View2;
        protected FormView FormView1;
        protected SqlDataSource sdsInquiry2;
        protected SqlDataSource sdsDesignerDepertment2;
        protected SqlDataSource sdsDesignerName2;
        protected SqlDataSource sdsSalespersonDepertment2;
        protected SqlDataSource sdsSalespersonName2;

        /// <summary>
        /// Selecting a grid row only switches to the detail view; the FormView's own data source
        /// supplies the record.
        /// </summary>
        protected void GridView1_SelectedIndexChanging(object sender, GridViewSelectEventArgs e)
        {
            MultiView1.ActiveViewIndex = 1;
        }

        /// <summary>
        /// Creates the inquiry row in the database straight away through the CreateInquiry stored
        /// procedure, then opens that row in edit mode. Without a cookie, an empty designer ID is
        /// sent.
        /// </summary>
        protected void ButtonNew_Click(object sender, EventArgs e)
        {
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
            {
                string designerID = "";
                if (Request.Cookies[DESIGNER_ID_INSERT_COOKIE] != null)
                {
                    designerID = HttpUtility.UrlDecode(Request.Cookies[DESIGNER_ID_INSERT_COOKIE].Value);
                }

                con.Open();

                SqlCommand cmd = new SqlCommand("CreateInquiry", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(new SqlParameter("DesignerID", designerID));
                // The procedure's integer RETURN value is read as the new inquiry's ID;
                // ExecuteScalar is called only to run the procedure.
                cmd.Parameters.Add(new SqlParameter("ReturnValue", SqlDbType.Int));
                cmd.Parameters["ReturnValue"].Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteScalar();
                int insertedInquiryID = (int)cmd.Parameters["ReturnValue"].Value;

                // Clearing first ensures the detail source selects only the row just created,
                // bound by its ID.
                sdsInquiry2.SelectParameters.Clear();
                sdsInquiry2.SelectParameters.Add("InquiryID", insertedInquiryID.ToString());

                MultiView1.ActiveViewIndex = 1;
                // Edit mode, not Insert, because the row already exists; sdsInquiry2_Updating then
                // fills in the edited values on save.
                FormView1.ChangeMode(FormViewMode.Edit);
            }
            
        }

        /// <summary>
        /// Goes back to the list without touching the database.
        /// </summary>
        protected void InsertCancelButton_Click(object sender, EventArgs e)
        {
            MultiView1.ActiveViewIndex = 0;
        }

        /// <summary>
        /// The redirect starts a fresh GET, so IsPostBack is false again; the list then restores
        /// the designer cookie and reruns the initial search in
        /// DropDownListDesignerName1_DataBound.
        /// </summary>
        protected void LinkButtonGoList_Click(object sender, EventArgs e)
        {
            MultiView1.ActiveViewIndex = 0;
            Response.Redirect("Default.aspx");
        }

        protected void FormView1_ItemInserted(object sender, FormViewInsertedEventArgs e)
        {
            MultiView1.ActiveViewIndex = 0;
            Response.Redirect("Default.aspx");
        }

        protected void FormView1_ItemDeleted(object sender, FormViewDeletedEventArgs e)
        {
            MultiView1.ActiveViewIndex = 0;
            Response.Redirect("Default.aspx");
        }

        /// <summary>
        /// Fills the parts of the detail form that plain binding can't handle: cascaded name lists
        /// that depend on the stored department, and dates shown without their time part.
        /// </summary>
        protected void FormView1_DataBound(object sender, EventArgs e)
        {
            switch (FormView1.CurrentMode)
            {
                case FormViewMode.Edit:
                    ((DropDownList)FormView1.FindControl("DropDownListDesignerName2")).Items.Clear();
                    ((DropDownList)FormView1.FindControl("DropDownListDesignerName2")).Items.Add(new ListItem());
                    // If the record has no designer department, the name list offers every
                    // employee and nothing is preselected. Otherwise the list is narrowed to that
                    // department and both lists are set to the stored values.
                    if (((DataRowView)FormView1.DataItem)["DesignerDepertment"].ToString() == "")
                    {
                        sdsDesignerName2.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] ");
                    }
                    else
                    {
                        // Single quotes are doubled so that a department name containing an
                        // apostrophe stays inside the SQL string literal.
                        sdsDesignerName2.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] = '{0}'", ((DataRowView)FormView1.DataItem)["DesignerDepertment"].ToString().Replace("'", "''"));
                        ((DropDownList)FormView1.FindControl("DropDownListDesignerName2")).SelectedValue = ((DataRowView)FormView1.DataItem)["DesignerID"].ToString();
                        ((DropDownList)FormView1.FindControl("DropDownListDesignerDepertment2")).SelectedValue = ((DataRowView)FormView1.DataItem)["DesignerDepertment"].ToString();
                    }

                    ((DropDownList)FormView1.FindControl("DropDownListSalespersonName2")).Items.Clear();
                    ((DropDownList)FormView1.FindControl("DropDownListSalespersonName2")).Items.Add(new ListItem());
                    if (((DataRowView)FormView1.DataItem)["SalespersonDepertment"].ToString() == "")
                    {
                        sdsSalespersonName2.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] ");
                    }
                    else
                    {
                        sdsSalespersonName2.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] = '{0}'", ((DataRowView)FormView1.DataItem)["SalespersonDepertment"].ToString().Replace("'", "''"));
                        ((DropDownList)FormView1.FindControl("DropDownListSalespersonName2")).SelectedValue = ((DataRowView)FormView1.DataItem)["SalespersonID"].ToString();
                        ((DropDownList)FormView1.FindControl("DropDownListSalespersonDepertment2")).SelectedValue = ((DataRowView)FormView1.DataItem)["SalespersonDepertment"].ToString();
                    }

                     ((Label)FormView1.FindControl("LabelCreatedTime2")).Text
                         = dateTimeObjectToString(((DataRowView)FormView1.DataItem)["CreatedTime"]);

                     ((TextBox)FormView1.FindControl("TextBoxResponseTimeLimit2")).Text
                        = dateTimeObjectToString(((DataRowView)FormView1.DataItem)["ResponseTimeLimit"]);

                     ((TextBox)FormView1.FindControl("TextBoxResponseTime2")).Text
                        = dateTimeObjectToString(((DataRowView)FormView1.DataItem)["ResponseTime"]);
                    break;
                // In read-only mode, only the three date labels need formatting; the lists are not
                // shown here.
                case FormViewMode.ReadOnly:

                     ((Label)FormView1.FindControl("LabelCreatedTime2")).Text
                        = dateTimeObjectToString(((DataRowView)FormView1.DataItem)["CreatedTime"]);

                     ((Label)FormView1.FindControl("LabelResponseTimeLimit2")).Text
                        = dateTimeObjectToString(((DataRowView)FormView1.DataItem)["ResponseTimeLimit"]);

                     ((Label)FormView1.FindControl("LabelResponseTime2")).Text
                        = dateTimeObjectToString(((DataRowView)FormView1.DataItem)["ResponseTime"]);
                    break;
            }
        }

        /// <summary>
        /// Fires before the update runs. It replaces the bound parameter values with the cascaded
        /// drop-downs' current selections and the parsed dates, because those controls are filled
        /// in code rather than by two-way binding.
        /// </summary>
        protected void sdsInquiry2_Updating(object sender, SqlDataSourceCommandEventArgs e)
        {
            e.Command.Parameters["@DesignerID"].Value
                = ((DropDownList)FormView1.FindControl("DropDownListDesignerName2")).SelectedValue;

            e.Command.Parameters["@SalespersonID"].Value
                = ((DropDownList)FormView1.FindControl("DropDownListSalespersonName2")).SelectedValue;

            // A blank or unparsable date text gives null from dateTimeStringToObject, which is
            // turned into DBNull so that the column is stored as NULL.
            e.Command.Parameters["@ResponseTimeLimit"].Value
                = dateTimeStringToObject(((TextBox)FormView1.FindControl("TextBoxResponseTimeLimit2")).Text) ?? DBNull.Value;

            e.Command.Parameters["@ResponseTime"].Value
                = dateTimeStringToObject(((TextBox)FormView1.FindControl("TextBoxResponseTime2")).Text) ?? DBNull.Value;

            // Remembers the saved designer for three months so the next new inquiry starts with
            // the same designer.
            HttpCookie cookie = new HttpCookie(DESIGNER_ID_INSERT_COOKIE, HttpUtility.UrlEncode(((DropDownList)FormView1.FindControl("DropDownListDesignerName2")).SelectedValue));
            cookie.Expires = DateTime.Now.AddMonths(3);
            Response.AppendCookie(cookie);
        }

        /// <summary>
        /// Formats a database value as yyyy-MM-dd for display. DBNull converts to an empty string,
        /// which fails TryParse and so gives an empty result; any time of day is dropped.
        /// </summary>
        private string dateTimeObjectToString(object o)
        {
            DateTime d;
            if (DateTime.TryParse(o.ToString(), out d))
            {
                return d.ToString("yyyy-MM-dd");
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns a boxed DateTime, or null when the text is empty or won't parse, so callers can
        /// test for null or use ?? DBNull.Value.
        /// </summary>
        private object dateTimeStringToObject(string s)
        {
            DateTime d;
            if (DateTime.TryParse(s, out d))
            {
                return d;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Narrows the designer name filter to the chosen department. Clearing removes names from
        /// the previous department, and the added blank item is the empty choice that Search treats
        /// as no designer filter.
        /// </summary>
        protected void DropDownListDesignerDepertment1_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownListDesignerName1.Items.Clear();
            DropDownListDesignerName1.Items.Add(new ListItem());
            // An empty department text means no department is chosen, so all employees are listed.
            if (DropDownListDesignerDepertment1.Text == "")
            {
                sdsDesignerName1.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] ");
            }
            else
            {
                sdsDesignerName1.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] = '{0}'", DropDownListDesignerDepertment1.Text.Replace("'", "''"));
            }
        }

        /// <summary>
        /// Same cascade as the designer lists, applied to the salesperson filter lists.
        /// </summary>
        protected void DropDownListSalespersonDepertment1_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownListSalespersonName1.Items.Clear();
            DropDownListSalespersonName1.Items.Add(new ListItem());
            if (DropDownListSalespersonDepertment1.Text == "")
            {
                sdsSalespersonName1.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] ");
            }
            else
            {
                sdsSalespersonName1.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] = '{0}'", DropDownListSalespersonDepertment1.Text.Replace("'", "''"));
            }
        }
        /// <summary>
        /// The detail-form version of the designer cascade. Its controls live inside the FormView's
        /// template, so they are reached with FindControl.
        /// </summary>
        protected void DropDownListDesignerDepertment2_SelectedIndexChanged(object sender, EventArgs e)
        {
            ((DropDownList)FormView1.FindControl("DropDownListDesignerName2")).Items.Clear();
            ((DropDownList)FormView1.FindControl("DropDownListDesignerName2")).Items.Add(new ListItem());
            if (((DropDownList)FormView1.FindControl("DropDownListDesignerDepertment2")).Text == "")
            {
                sdsDesignerName2.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] ");
            }
            else
            {
                sdsDesignerName2.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] = '{0}'", ((DropDownList)FormView1.FindControl("DropDownListDesignerDepertment2")).Text.Replace("'", "''"));
            }
        }

        /// <summary>
        /// The detail-form version of the salesperson cascade.
        /// </summary>
        protected void DropDownListSalespersonDepertment2_SelectedIndexChanged(object sender, EventArgs e)
        {
            ((DropDownList)FormView1.FindControl("DropDownListSalespersonName2")).Items.Clear();
            ((DropDownList)FormView1.FindControl("DropDownListSalespersonName2")).Items.Add(new ListItem());
            if (((DropDownList)FormView1.FindControl("DropDownListSalespersonDepertment2")).Text == "")
            {
                sdsSalespersonName2.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] ");
            }
            else
            {
                sdsSalespersonName2.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] = '{0}'", ((DropDownList)FormView1.FindControl("DropDownListSalespersonDepertment2")).Text.Replace("'", "''"));
            }
        }
        /// <summary>
        /// Runs the search, then saves the chosen designer filter in a cookie for three months so
        /// it is preselected on the next visit.
        /// </summary>
        protected void ButtonSearch_Click(object sender, EventArgs e)
        {
            Search();

            HttpCookie cookie = new HttpCookie(DESIGNER_ID_SELECT_COOKIE, HttpUtility.UrlEncode(DropDownListDesignerName1.SelectedItem.Value));
            cookie.Expires = DateTime.Now.AddMonths(3);
            Response.AppendCookie(cookie);
        }

        /// <summary>
        /// Builds the list query from every filter control and assigns it to sdsInquiry1. The grid
        /// then runs this query when it binds. Text fields always add a condition; drop-downs, the
        /// ID and the dates add one only when a value is set.
        /// </summary>
        private void Search()
        {
            StringBuilder sqlCommand = new StringBuilder();
            // The query ends in WHERE with no space. It is followed directly by the first
            // condition group, which starts with "(". The designer and salesperson are joined
            // separately to TableEmp under two aliases, so each can be filtered by its own
            // department and ID.
            sqlCommand.Append("SELECT [InquiryID], EmpDesigner.EmpDepertment AS DesignerDepertment, EmpDesigner.EmpName AS DesignerName, EmpSalesperson.EmpDepertment AS SalespersonDepertment, EmpSalesperson.EmpName AS SalespersonName, [ResponseTimeLimit], [ResponseTime], [Customer], [MachineType], [InquiryResult], [ManHours], [EstimateNo] FROM [TableInquiry] LEFT JOIN [TableEmp] AS EmpDesigner ON TableInquiry.DesignerID = EmpDesigner.EmpID LEFT JOIN [TableEmp] AS EmpSalesperson ON TableInquiry.SalespersonID = EmpSalesperson.EmpID WHERE");
            sqlCommand.Append(CreateSelectedCommand("Customer", TextBoxCustomer1.Text));
            sqlCommand.Append(" AND " + CreateSelectedCommand("MachineType", TextBoxMachineType1.Text));
            sqlCommand.Append(" AND " + CreateSelectedCommand("InquiryResult", TextBoxInquiryResult1.Text));
            sqlCommand.Append(" AND " + CreateSelectedCommand("EstimateNo", TextBoxEstimateNo1.Text));
            sqlCommand.Append(" AND " + CreateSelectedCommandRequestResponseMemo(TextBoxRequestResponseMemo.Text));
            
            // The inquiry ID is compared as a quoted literal and is left to SQL Server to convert.
            if (TextBoxInquiryID1.Text != "")
            {
                sqlCommand.Append(string.Format("AND [InquiryID] = '{0}'", TextBoxInquiryID1.Text.Replace("'", "''")));
            }
            if (DropDownListDesignerDepertment1.Text != "")
            {
                sqlCommand.Append(string.Format(" AND EmpDesigner.EmpDepertment = '{0}'", DropDownListDesignerDepertment1.Text.Replace("'", "''")));
            }
            if (DropDownListDesignerName1.Text != "")
            {
                sqlCommand.Append(string.Format(" AND EmpDesigner.EmpID = '{0}'", DropDownListDesignerName1.Text.Replace("'", "''")));
            }
            if (DropDownListSalespersonDepertment1.Text != "")
            {
                sqlCommand.Append(string.Format(" AND EmpSalesperson.EmpDepertment = '{0}'", DropDownListSalespersonDepertment1.Text.Replace("'", "''")));
            }
            if (DropDownListSalespersonName1.Text != "")
            {
                sqlCommand.Append(string.Format(" AND EmpSalesperson.EmpID = '{0}'", DropDownListSalespersonName1.Text.Replace("'", "''")));
            }
            // A date bound is applied only when the text parses; the parsed DateTime is written
            // into the literal by string.Format's default formatting.
            if (dateTimeStringToObject(TextBoxResponseTimeLimitBegin1.Text) != null)
            {
                sqlCommand.Append(string.Format(" AND [ResponseTimeLimit] >= '{0}'", dateTimeStringToObject(TextBoxResponseTimeLimitBegin1.Text)));
            }
            if (dateTimeStringToObject(TextBoxResponseTimeLimitEnd1.Text) != null)
            {
                sqlCommand.Append(string.Format(" AND [ResponseTimeLimit] <= '{0}'", dateTimeStringToObject(TextBoxResponseTimeLimitEnd1.Text)));
            }
            // One listed status text keeps only inquiries that have a response time, and the other
            // keeps only those without one; any other value, such as a blank choice, adds no
            // condition.
            switch(DropDownListResponseStatus.Text){
                case "有":
                    sqlCommand.Append(" AND [ResponseTime] IS NOT NULL");
                    break;
                case "無":
                    sqlCommand.Append(" AND [ResponseTime] IS NULL");
                    break;
            }
            // Sorts unanswered inquiries (NULL ResponseTime) first, then answered ones by newest
            // response, and breaks ties by the earliest response time limit.
            sqlCommand.Append(" ORDER BY CASE WHEN [ResponseTime] IS NULL THEN 0 ELSE 1 END, [ResponseTime] DESC, [ResponseTimeLimit]");
            sdsInquiry1.SelectCommand = sqlCommand.ToString();
        }

        /// <summary>
        /// Turns free text into a group of LIKE conditions on one column, joined by AND, so a row
        /// must contain every space-separated word. ISNULL makes NULL columns compare as empty. An
        /// empty value splits into one empty word, giving LIKE '%%', which matches every row. For
        /// example, "ab cd" on Customer gives "(ISNULL(Customer, '') LIKE '%ab%' AND
        /// ISNULL(Customer, '') LIKE '%ab%' AND ISNULL(Customer, '') LIKE '%cd%')".
        /// </summary>
        private string CreateSelectedCommand(string key, string value)
        {
            // Here "*" becomes the SQL wildcard "%", a full-width space becomes an ordinary space
            // so that it also separates words, and quotes are doubled. Two spaces in a row produce
            // an empty word, which matches every row.
            string s = value.Replace("*", "%").Replace("　", " ").Replace("'", "''");
            string[] keywords = s.Split(' ');
            string sqlCommand;
            // The first word's condition opens the group. The loop below then adds a condition for
            // every word, including the first again.
            sqlCommand = string.Format("(ISNULL({0}, '') LIKE '%{1}%'", key, keywords[0]);
            for (int i = 0; i < keywords.Length; i++)
            {
                sqlCommand += string.Format(" AND ISNULL({0}, '') LIKE '%{1}%'", key, keywords[i]);
            }
            sqlCommand += ")";
            return sqlCommand;
        }

        /// <summary>
        /// Works like CreateSelectedCommand, but each word may match any of Request, Response or
        /// the inquiry's Memo. Memo is qualified with TableInquiry because the joined TableEmp also
        /// has a Memo column.
        /// </summary>
        private string CreateSelectedCommandRequestResponseMemo(string requestResponseMemo)
        {
            string s = requestResponseMemo.Replace("*", "%").Replace("　", " ").Replace("'", "''");
            string[] keywords = s.Split(' ');
            string sqlCommand;
            sqlCommand = string.Format("((ISNULL(Request, '') LIKE '%{0}%' OR ISNULL(Response, '') LIKE '%{0}%' OR ISNULL(TableInquiry.Memo, '') LIKE '%{0}%')", keywords[0]);
            for (int i = 0; i < keywords.Length; i++)
            {
                sqlCommand += string.Format(" AND (ISNULL(Request, '') LIKE '%{0}%' OR ISNULL(Response, '') LIKE '%{0}%' OR ISNULL(TableInquiry.Memo, '') LIKE '%{0}%')", keywords[i]);
            }
            sqlCommand += ")";
            return sqlCommand;
        }

        /// <summary>
        /// Resets every filter to empty without running a search; the grid keeps its current
        /// results until the next search.
        /// </summary>
        protected void ButtonClear_Click(object sender, EventArgs e)
        {
            TextBoxInquiryID1.Text = "";
            TextBoxEstimateNo1.Text = "";
            // Index 0 is the first item of each list, which is taken to be the empty choice.
            DropDownListDesignerDepertment1.SelectedIndex = 0;
            DropDownListDesignerName1.SelectedIndex = 0;
            DropDownListSalespersonDepertment1.SelectedIndex = 0;
            DropDownListSalespersonName1.SelectedIndex = 0;
            TextBoxResponseTimeLimitBegin1.Text = "";
            TextBoxResponseTimeLimitEnd1.Text = "";
            DropDownListResponseStatus.SelectedIndex = 0;
            TextBoxCustomer1.Text = "";
            TextBoxMachineType1.Text = "";
            TextBoxInquiryResult1.Text = "";
            TextBoxRequestResponseMemo.Text = "";
        }

        /// <summary>
        /// The four validators below pass only when the text parses as a date. An empty text, under
        /// the standard CustomValidator behaviour, does not raise ServerValidate unless
        /// ValidateEmptyText is set.
        /// </summary>
        protected void CustomValidatorResponseTimeLimit_ServerValidate(object source, ServerValidateEventArgs args)
        {
            DateTime d;
            args.IsValid = DateTime.TryParse(args.Value, out d);
        }

        protected void CustomValidatorResponseTime_ServerValidate(object source, ServerValidateEventArgs args)
        {
            DateTime d;
            args.IsValid = DateTime.TryParse(args.Value, out d);
        }

        protected void CustomValidatorResponseTimeLimitBegin_ServerValidate(object source, ServerValidateEventArgs args)
        {
            DateTime d;
            args.IsValid = DateTime.TryParse(args.Value, out d);
        }

        protected void CustomValidatorResponseTimeLimitEnd_ServerValidate(object source, ServerValidateEventArgs args)
        {
            DateTime d;
            args.IsValid = DateTime.TryParse(args.Value, out d);
        }

        /// <summary>
        /// Runs after the designer name list binds.
        /// </summary>
        protected void DropDownListDesignerName1_DataBound(object sender, EventArgs e)
        {
            // Only on a fresh load: the designer filter is restored from its cookie, and the first
            // search runs so the list isn't empty. On postbacks, the submitted selection is left
            // alone.
            if (!IsPostBack)
            {
                if (Request.Cookies[DESIGNER_ID_SELECT_COOKIE] != null)
                {
                    DropDownListDesignerName1.Text = HttpUtility.UrlDecode(Request.Cookies[DESIGNER_ID_SELECT_COOKIE].Value);
                }
                Search();
            }
        }

        /// <summary>
        /// After the department list binds, this looks up the department of the designer stored in
        /// the select cookie and selects it. It also narrows the designer name source to that
        /// department so the remembered designer can appear in it.
        /// </summary>
        protected void DropDownListDesignerDepertment1_DataBound(object sender, EventArgs e)
        {
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
            {
                string designerID = "";
                if (Request.Cookies[DESIGNER_ID_SELECT_COOKIE] != null)
                {
                    designerID = HttpUtility.UrlDecode(Request.Cookies[DESIGNER_ID_SELECT_COOKIE].Value);
                }

                con.Open();
                SqlCommand cmd = new SqlCommand("SELECT EmpDepertment FROM TableEmp WHERE EmpID = @EmpID", con);
                cmd.Parameters.AddWithValue("@EmpID", designerID ?? "");
                // ExecuteScalar gives null when no employee has that ID, and the lists are then
                // left unchanged. A NULL department comes back as DBNull, whose text is empty, so
                // the full employee list is used.
                if(cmd.ExecuteScalar() != null){
                    DropDownListDesignerDepertment1.Text = cmd.ExecuteScalar().ToString();
                    if (DropDownListDesignerDepertment1.Text == "")
                    {
                        sdsDesignerName1.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] ");
                    }
                    else
                    {
                        DropDownListDesignerName1.Items.Clear();
                        DropDownListDesignerName1.Items.Add(new ListItem());
                        sdsDesignerName1.SelectCommand = string.Format("SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] = '{0}'", DropDownListDesignerDepertment1.Text.Replace("'", "''"));
                    }
                }
            }
        }

        /// <summary>
        /// Sorting and paging rebind the grid. The query is rebuilt from the current filter
        /// controls so the new page or order keeps the same filters.
        /// </summary>
        protected void GridView1_Sorted(object sender, EventArgs e)
        {
            Search();
        }

        protected void GridView1_PageIndexChanged(object sender, EventArgs e)
        {
            Search();
        }

        /// <summary>
        /// AffectedRows here is the number of rows the list query returned; it is shown after the
        /// fixed label text.
        /// </summary>
        protected void sdsInquiry1_Selected(object sender, SqlDataSourceStatusEventArgs e)
        {
            LabelNumRows.Text = string.Format("総レコード数: {0}", e.AffectedRows);
        }
    }
}
