/*
 * Drives the employee maintenance page through a simulated browser, posting button clicks and
 * field values and then checking the grid's first column, labels or HTML. The constructor loads
 * three employees and one inquiry that names E1, so every test starts from that data. All tests
 * join the "app" collection, so xUnit runs them one after another rather than in parallel with
 * others in it.
 */
using Xunit;

namespace InquiryManager.Tests
{
    [Collection("app")]
    public class SetEmpTests
    {
        public SetEmpTests()
        {
            // Fields are ID, name, department and memo; only E1 has a memo, and E2 and E3 share a
            // department.
            Browser.Import("Emp", "\"E1\",\"山田\",\"設計部\",\"ベテラン\"\n\"E2\",\"佐藤\",\"営業部\",\"\"\n\"E3\",\"山口\",\"営業部\",\"\"\n");
            // The third field of inquiry 1 holds E1, which ties E1 to an inquiry.
            Browser.Import("Inquiry", "\"1\",\"\",\"E1\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\"\n");
        }

        [Fact]
        public void SearchByNameAndByDepartment()
        {
            var page = new Browser().Get("SetEmp.aspx");
            // The name fragment matches E1 and E3 but not E2, so name search is a partial match.
            page.Post("ButtonSearch", values: new[] { "TextBoxEmpName", "山" });
            Assert.Equal(new[] { "E1", "E3" }, page.FirstColumn().OrderBy(id => id));
            page.Post("ButtonSearch", values: new[] { "TextBoxEmpName", "", "DropDownListEmpDepertment", "営業部", "TextBoxMemo", "" });
            Assert.Equal(new[] { "E2", "E3" }, page.FirstColumn().OrderBy(id => id));
            // The memo fragment matches only E1's memo.
            page.Post("ButtonSearch", values: new[] { "DropDownListEmpDepertment", "", "TextBoxMemo", "ベテ" });
            Assert.Equal(new[] { "E1" }, page.FirstColumn());
        }

        [Fact]
        public void NewEmployeeIsInsertedAndListed()
        {
            var page = new Browser().Get("SetEmp.aspx");
            page.Post("ButtonNew");
            // Cancelling the insert leaves the original three rows.
            page.Post("FormView1$InsertCancelButton");
            Assert.Equal(3, page.FirstColumn().Length);
            page.Post("ButtonNew");
            page.Post("FormView1$InsertButton", values: new[] { "FormView1$TextBoxEmpID", "E4", "FormView1$TextBoxEmpName", "鈴木", "FormView1$TextBoxEmpDepertment", "品質部" });
            Assert.Equal("SetEmp.aspx", page.Page);
            Assert.Contains("E4", page.FirstColumn());
            // The new department shows up as a dropdown option, so that list follows employee
            // data.
            Assert.Contains("<option value=\"品質部\">", page.Html);
        }

        [Fact]
        public void EmployeeIsEdited()
        {
            var page = new Browser().Get("SetEmp.aspx");
            // The Select argument is a row index, found from the first column rather than assumed
            // from row order.
            page.Post(target: "GridView1", argument: "Select$" + Array.IndexOf(page.FirstColumn(), "E2"));
            page.Post("FormView1$EditButton");
            page.Post("FormView1$UpdateButton", values: new[] { "FormView1$TextBoxEmpName", "佐藤花子", "FormView1$TextBoxMemo", "異動" });
            Assert.Equal("佐藤花子", page.Text("FormView1_LabelEmpName"));
            Assert.Equal("異動", page.Text("FormView1_LabelMemo"));
        }

        [Fact]
        public void DeleteIsRefusedWhileAnInquiryNamesTheEmployee()
        {
            var page = new Browser().Get("SetEmp.aspx");
            page.Post(target: "GridView1", argument: "Select$" + Array.IndexOf(page.FirstColumn(), "E1"));
            Assert.Equal(new[] { "1" }, page.FirstColumn("GridViewUsed"));
            page.Post("FormView1$DeleteButton");
            Assert.NotNull(page.Text("LabelErrorMessage"));
            Assert.Equal("山田", page.Text("FormView1_LabelEmpName"));
            // The inquiry now names E2 and E3 instead of E1, which frees E1 for deletion.
            Browser.Import("Inquiry", "\"1\",\"\",\"E2\",\"E3\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\"\n");
            page.Post("FormView1$DeleteButton");
            Assert.Null(page.Text("LabelErrorMessage"));
            Assert.Equal(new[] { "E2", "E3" }, page.FirstColumn().OrderBy(id => id));
        }
    }
}
