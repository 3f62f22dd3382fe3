/*
 * Exercises the inquiry list page through Browser against the shared app. xUnit builds the class
 * anew for each test, so every test starts from three employees and three inquiries imported in
 * the constructor. The tests cover search conditions and the cookie remembering the chosen
 * designer, Clear, department lists narrowing the name lists, sort and paging that keep the
 * search, and the form's open, new, edit, date check and delete. They also cover a first visit
 * opened from a preset cookie.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace InquiryManager.Tests
{
    [Collection("app")]
    public class DefaultTests
    {
        public DefaultTests()
        {
            // E1 and E3 are in 設計部 and E2 in 営業部. Inquiries 1 and 2 carry E1 in the third field
            // and 3 carries E3. Only inquiry 1 has a sixth field, and "ポンプ" appears in text fields
            // of 1 and 2.
            Browser.Import("Emp", "\"E1\",\"山田\",\"設計部\",\"\"\n\"E2\",\"佐藤\",\"営業部\",\"\"\n\"E3\",\"田中\",\"設計部\",\"\"\n");
            Browser.Import("Inquiry",
                "\"1\",\"2026/12/01 9:00:00\",\"E1\",\"E2\",\"2026/12/10 0:00:00\",\"2026/12/05 0:00:00\",\"客A\",\"\",\"\",\"\",\"\",\"ポンプ 交換\",\"\",\"\"\n" +
                "\"2\",\"2026/12/02 9:00:00\",\"E1\",\"\",\"2026/12/20 0:00:00\",\"\",\"客B\",\"\",\"\",\"\",\"\",\"\",\"\",\"ポンプ\"\n" +
                "\"3\",\"2026/12/03 9:00:00\",\"E3\",\"E2\",\"2026/12/30 0:00:00\",\"\",\"客C\",\"\",\"\",\"\",\"\",\"\",\"\",\"\"\n");
        }

        static Browser Open(string inquiryID, bool edit = false)
        {
            var page = new Browser().Get("Default.aspx");
            // The Select argument is the row's position in the grid, not the ID. IndexOf gives -1
            // when the ID is not listed.
            page.Post(target: "GridView1", argument: "Select$" + Array.IndexOf(page.FirstColumn(), inquiryID));
            if (edit) page.Post("FormView1$EditButton");
            return page;
        }

        static string[] Options(Browser page, string name)
        {
            // All option values are returned, including the empty first one.
            var select = Regex.Match(page.Html, "<select name=\"" + Regex.Escape(name) + "\".*?</select>", RegexOptions.Singleline).Value;
            return Regex.Matches(select, "value=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void SearchByDesignerAndResponseStatus()
        {
            var page = new Browser().Get("Default.aspx");
            Assert.Equal("総レコード数: 3", page.Text("LabelNumRows"));
            // E1 keeps inquiries 1 and 2, and 無 then leaves 2, the one whose sixth field is empty.
            page.Post("ButtonSearch", values: new[] { "DropDownListDesignerName1", "E1", "DropDownListResponseStatus", "無" });
            Assert.Equal(new[] { "2" }, page.FirstColumn());
            Assert.Equal("総レコード数: 1", page.Text("LabelNumRows"));
            Assert.Equal("E1", page.Cookies.GetCookies(new Uri(App.Url))["designer_id_select"].Value);
        }

        [Fact]
        public void SearchByDateRangeAndKeywords()
        {
            var page = new Browser().Get("Default.aspx");
            // The fifth fields are 12/10, 12/20 and 12/30, so only inquiry 2 falls within
            // 12/15–12/25.
            page.Post("ButtonSearch", values: new[] { "TextBoxResponseTimeLimitBegin1", "2026/12/15", "TextBoxResponseTimeLimitEnd1", "2026/12/25" });
            Assert.Equal(new[] { "2" }, page.FirstColumn());
            // The dates are cleared explicitly because Post carries over the previous form values.
            // The keywords are split by a full-width space and both must match, which only inquiry
            // 1 does.
            page.Post("ButtonSearch", values: new[] { "TextBoxResponseTimeLimitBegin1", "", "TextBoxResponseTimeLimitEnd1", "", "TextBoxRequestResponseMemo", "交換　ポンプ" });
            Assert.Equal(new[] { "1" }, page.FirstColumn());
            // The '*' must span characters for both 1 and 2 to match. The result order is not
            // fixed, hence the sort.
            page.Post("ButtonSearch", values: new[] { "TextBoxRequestResponseMemo", "ポ*プ" });
            Assert.Equal(new[] { "1", "2" }, page.FirstColumn().OrderBy(id => id));
        }

        [Fact]
        public void ClearEmptiesTheConditions()
        {
            var page = new Browser().Get("Default.aspx");
            page.Post("ButtonSearch", values: new[] { "TextBoxCustomer1", "客", "DropDownListDesignerName1", "E1", "DropDownListResponseStatus", "有" });
            page.Post("ButtonClear");
            var fields = page.Fields();
            Assert.All(new[] { "TextBoxCustomer1", "DropDownListDesignerName1", "DropDownListResponseStatus" }, name => Assert.Equal("", fields[name]));
        }

        [Fact]
        public void DepartmentNarrowsTheNames()
        {
            var page = new Browser().Get("Default.aspx");
            // Posting with the drop-down as target emulates its auto-postback. 設計部 narrows the
            // names to E1 and E3, and "" restores all three.
            page.Post(target: "DropDownListDesignerDepertment1", values: new[] { "DropDownListDesignerDepertment1", "設計部" });
            Assert.Equal(new[] { "", "E1", "E3" }, Options(page, "DropDownListDesignerName1").OrderBy(id => id));
            page.Post(target: "DropDownListDesignerDepertment1", values: new[] { "DropDownListDesignerDepertment1", "" });
            Assert.Equal(new[] { "", "E1", "E2", "E3" }, Options(page, "DropDownListDesignerName1").OrderBy(id => id));
            page = Open("1", edit: true);
            page.Post(target: "FormView1$DropDownListSalespersonDepertment2", values: new[] { "FormView1$DropDownListSalespersonDepertment2", "設計部" });
            Assert.Equal(new[] { "", "E1", "E3" }, Options(page, "FormView1$DropDownListSalespersonName2").OrderBy(id => id));
        }

        [Fact]
        public void SortAndPageKeepTheSearch()
        {
            // Thirteen inquiries, with only ID 7 given E3, so the E1 search yields twelve. Sorted
            // by ID, the first page holds 1–6 and 8–11 and page 2 holds 12 and 13.
            Browser.Import("Inquiry", string.Concat(Enumerable.Range(1, 13).Select(id =>
                "\"" + id + "\",\"\",\"" + (id == 7 ? "E3" : "E1") + "\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\"\n")));
            var page = new Browser().Get("Default.aspx");
            page.Post("ButtonSearch", values: new[] { "DropDownListDesignerName1", "E1" });
            page.Post(target: "GridView1", argument: "Sort$InquiryID");
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "8", "9", "10", "11" }, page.FirstColumn());
            page.Post(target: "GridView1", argument: "Page$2");
            Assert.Equal(new[] { "12", "13" }, page.FirstColumn());
        }

        [Fact]
        public void OpenShowsDatesAsYearMonthDay()
        {
            var page = Open("1");
            // Imported as "2026/12/01 9:00:00", the dates are shown zero-padded as yyyy-MM-dd
            // without time.
            Assert.Equal("2026-12-01", page.Text("FormView1_LabelCreatedTime2"));
            Assert.Equal("2026-12-10", page.Text("FormView1_LabelResponseTimeLimit2"));
            Assert.Equal("2026-12-05", page.Text("FormView1_LabelResponseTime2"));
        }

        [Fact]
        public void NewUsesTheDesignerLastSaved()
        {
            var page = new Browser().Get("Default.aspx");
            // The cookie is preset before New; the new record must take E3 and its department 設計部
            // from it.
            page.Cookies.Add(new Uri(App.Url), new Cookie("designer_id_insert", "E3"));
            page.Post("ButtonNew");
            Assert.Equal("E3", page.Fields()["FormView1$DropDownListDesignerName2"]);
            Assert.Equal("設計部", page.Fields()["FormView1$DropDownListDesignerDepertment2"]);
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), page.Text("FormView1_LabelCreatedTime2"));
            // A fresh list holding ID 4 shows that New saved a record after 1–3.
            Assert.Contains("4", new Browser().Get("Default.aspx").FirstColumn());
        }

        [Fact]
        public void EditSavesDatesAndAClearedDate()
        {
            var page = Open("1", edit: true);
            // The limit is set, the response date emptied and the customer changed in one update.
            page.Post("FormView1$UpdateButton", values: new[] { "FormView1$TextBoxResponseTimeLimit2", "2027/1/15", "FormView1$TextBoxResponseTime2", "", "FormView1$TextBoxCustomer2", "客X" });
            Assert.Equal("2027-01-15", page.Text("FormView1_LabelResponseTimeLimit2"));
            Assert.Equal("", page.Text("FormView1_LabelResponseTime2"));
            Assert.Contains("客X", Open("1").Html);
            // Saving stores the record's designer E1 in the designer_id_insert cookie.
            Assert.Equal("E1", page.Cookies.GetCookies(new Uri(App.Url))["designer_id_insert"].Value);
        }

        [Fact]
        public void NonDateIsRefused()
        {
            var page = Open("1", edit: true);
            page.Post("FormView1$UpdateButton", values: new[] { "FormView1$TextBoxResponseTime2", "abc" });
            // The Update button is still present, so the form stayed in edit mode, and the stored
            // date stays 2026-12-05.
            Assert.Contains("FormView1$UpdateButton", page.Html);
            Assert.Equal("2026-12-05", Open("1").Text("FormView1_LabelResponseTime2"));
        }

        [Fact]
        public void DeleteRemovesTheRow()
        {
            var page = Open("2");
            page.Post("FormView1$DeleteButton");
            Assert.Equal(new[] { "1", "3" }, page.FirstColumn().OrderBy(id => id));
        }

        [Fact]
        public void FirstVisitOpensWithTheDesignerChosenLast()
        {
            var page = new Browser();
            // The cookie exists before the first request, so the initial page already filters by
            // E3 and lists only inquiry 3.
            page.Cookies.Add(new Uri(App.Url), new Cookie("designer_id_select", "E3"));
            page.Get("Default.aspx");
            Assert.Equal("設計部", page.Fields()["DropDownListDesignerDepertment1"]);
            Assert.Equal("E3", page.Fields()["DropDownListDesignerName1"]);
            Assert.Equal(new[] { "3" }, page.FirstColumn());
        }
    }
}
