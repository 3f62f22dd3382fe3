/*
 * Drives the running app's data management page and checks that CSV survives an import-then-export
 * round trip byte for byte. The round trip keeps doubled quotes, CRLF inside fields, dates and
 * empty fields. The tests also check the download file name, that a second import replaces the
 * rows, that a missing or malformed upload leaves the rows as they were, and that Clear empties a
 * table. All tests share the single app started by the "app" collection.
 */
using Xunit;

namespace InquiryManager.Tests
{
    [Collection("app")]
    public class AdministrationTests
    {
        /// <summary>
        /// Each record ends in \n. The second key is E2 followed by an escaped quote, and the first
        /// memo holds doubled quotes and an embedded CRLF.
        /// </summary>
        const string Emp = "\"E1\",\"山田\",\"設計部\",\"メモ \"\"引用\"\"_\r\n二行目\"\n\"E2\"\"\",\"佐藤\",\"営業部\",\"\"\n";
        const string Inquiry = "\"7\",\"2026/12/01 9:30:00\",\"E1\",\"E2\",\"2026/12/20 0:00:00\",\"\",\"客 \"\"A\"\"\",\"M1\",\"\",\"1.5\",\"ES-1\",\"依頼_\r\n二行目\",\"\",\"\"\n";

        static string Export(string table, out string fileName)
        {
            // Pressing Button<table>Export returns a CSV response, which Post leaves out of Html.
            // The raw Content-Disposition value is read so the exact "filename = " spacing can be
            // asserted.
            var response = new Browser().Get("Administration.aspx").Post("Button" + table + "Export");
            fileName = response.Content.Headers.NonValidated["Content-Disposition"].ToString();
            return response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void ShowsAssemblyInfoAndLinks()
        {
            var page = new Browser().Get("Administration.aspx");
            Assert.Equal("InquiryManager 1.0.0.0 Copyright © 2026 InquiryManager", page.Text("LabelInfo"));
            Assert.Matches("id=\"LinkButtonDefault\"[^>]*Default.aspx", page.Html);
            Assert.Matches("id=\"LinkButtonSetEmp\"[^>]*SetEmp.aspx", page.Html);
        }

        [Fact]
        public void EmpExportImportsBackToTheSameRows()
        {
            Browser.Import("Emp", Emp);
            Assert.Equal(Emp, Export("Emp", out string fileName));
            Assert.Matches(@"^attachment; filename = emp_\d{8}_\d{6}\.csv$", fileName);
            // Importing a changed copy and then the original ends with the original rows only, so
            // each import replaced the previous rows rather than merging.
            Browser.Import("Emp", Emp.Replace("山田", "山本"));
            Browser.Import("Emp", Emp);
            Assert.Equal(Emp, Export("Emp", out _));
        }

        [Fact]
        public void InquiryExportKeepsDatesQuotesAndLineBreaks()
        {
            Browser.Import("Inquiry", Inquiry);
            string exported = Export("Inquiry", out string fileName);
            Assert.Equal(Inquiry, exported);
            Assert.StartsWith("attachment; filename = inquiry_", fileName);
            // After an extra all-empty row 8, re-importing the export yields exactly Inquiry
            // again, so row 8 is gone.
            Browser.Import("Inquiry", "\"8\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\"\n");
            Browser.Import("Inquiry", exported);
            Assert.Equal(Inquiry, Export("Inquiry", out _));
        }

        [Fact]
        public void ImportWithNoFileOrABadFileLeavesTheRows()
        {
            Browser.Import("Emp", Emp);
            // The import is posted with no file part at all.
            new Browser().Get("Administration.aspx").Post("ButtonEmpImport");
            Assert.Equal(Emp, Export("Emp", out _));
            // The second record has one field. The import answers with a non-success status, which
            // makes Post's Assert.True throw TrueException.
            Assert.Throws<Xunit.Sdk.TrueException>(() => Browser.Import("Emp", "\"E9\",\"x\",\"y\",\"\"\n\"E10\"\n"));
            Assert.Equal(Emp, Export("Emp", out _));
        }

        [Fact]
        public void ClearEmptiesTheTable()
        {
            Browser.Import("Inquiry", Inquiry);
            new Browser().Get("Administration.aspx").Post("ButtonInquiryClear");
            Assert.Equal("", Export("Inquiry", out _));
        }
    }
}
