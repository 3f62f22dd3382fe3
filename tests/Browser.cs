/*
 * Starts the application once for the "app" collection and emulates a WebForms browser against it.
 * App runs start.sh, polls Administration.aspx until it answers, and on disposal sends TERM and
 * waits. Browser.Get stores the page path and HTML. Post rebuilds the form from that HTML,
 * including hidden fields such as view state, then applies overrides and the pressed button or
 * postback target and sends it as multipart. An HTML reply replaces Html and Page, so successive
 * Posts continue from the page now shown. Parallel test runs are disabled because every test
 * shares one app and database.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InquiryManager.Tests
{
    /// <summary>
    /// README の起動コマンド (start.sh) でアプリを起動し、テストの終わりに止める。
    /// </summary>
    public sealed class App : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/";
        readonly Process process;

        public App()
        {
            // The search walks up from the build output to the first folder holding start.sh. At
            // the filesystem root GetDirectoryName gives null, so an exception ends the search
            // instead of an endless loop.
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root);
            process = Process.Start(new ProcessStartInfo("bash", Path.Combine(root, "start.sh")));
            using var http = new HttpClient();
            // Polls once a second. Failed requests surface as AggregateException from .Result and
            // are swallowed only within five minutes while the process still runs; after that the
            // exception escapes and the fixture fails.
            for (var until = DateTime.Now.AddMinutes(5); ; Thread.Sleep(1000))
            {
                try { if (http.GetAsync(Url + "Administration.aspx").Result.IsSuccessStatusCode) return; }
                catch (AggregateException) when (DateTime.Now < until && !process.HasExited) { }
            }
        }

        public void Dispose()
        {
            // TERM is sent with the kill command, and then the bash process itself is awaited.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<App> { }

    /// <summary>
    /// ブラウザーのようにページを取得し、フォームの値（隠しフィールドを含む）と押したボタンでポストバックする。
    /// </summary>
    public sealed class Browser
    {
        /// <summary>
        /// Public so tests can preset or read cookies. The handler shares it, so cookies the server
        /// sets persist across this Browser's requests.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();
        readonly HttpClient http;
        public string Page, Html;

        public Browser()
        {
            http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(App.Url) };
        }

        public Browser Get(string page)
        {
            Page = page;
            Html = http.GetStringAsync(page).Result;
            return this;
        }

        /// <summary>
        /// button を押す（または target の __doPostBack）。values は "名前", "値" の並び。
        /// </summary>
        public HttpResponseMessage Post(string button = null, string target = null, string argument = "", (string Name, string Csv) file = default, params string[] values)
        {
            var fields = Fields();
            // values holds name/value pairs that override the scraped fields; an odd length throws
            // on the missing value.
            for (int i = 0; i < values.Length; i += 2) fields[values[i]] = values[i + 1];
            // WebForms recognizes the clicked button by its name appearing in the form, so the
            // value is irrelevant.
            if (button != null) fields[button] = button;
            // Emulates __doPostBack, used for GridView commands and auto-postback drop-downs.
            if (target != null) { fields["__EVENTTARGET"] = target; fields["__EVENTARGUMENT"] = argument; }
            var form = new MultipartFormDataContent();
            foreach (var f in fields) form.Add(new StringContent(f.Value), f.Key);
            if (file.Name != null) form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(file.Csv)), file.Name, "data.csv");
            var response = http.PostAsync(Page, form).Result;
            Assert.True(response.IsSuccessStatusCode, response.Content.ReadAsStringAsync().Result);
            // A CSV download leaves Html and Page untouched. After redirects followed by
            // HttpClient, Page becomes the final page.
            if (response.Content.Headers.ContentType?.MediaType == "text/html")
            {
                Html = response.Content.ReadAsStringAsync().Result;
                Page = response.RequestMessage.RequestUri.AbsolutePath.TrimStart('/');
            }
            return response;
        }

        /// <summary>
        /// ブラウザーが送るフォームの値: input、選ばれている option、textarea。
        /// </summary>
        public Dictionary<string, string> Fields()
        {
            var fields = new Dictionary<string, string>();
            // Only inputs whose type attribute comes first and is hidden or text are read. A
            // missing value attribute yields "", because a failed group match is empty.
            foreach (Match m in Regex.Matches(Html, @"<input type=""(?:hidden|text)""[^>]*>"))
                fields[Decode(Regex.Match(m.Value, @" name=""([^""]*)""").Groups[1].Value)] = Decode(Regex.Match(m.Value, @" value=""([^""]*)""").Groups[1].Value);
            // The newline right after the opening tag is dropped, as browsers do. Text containing
            // '<' is not matched.
            foreach (Match m in Regex.Matches(Html, @"<textarea[^>]* name=""([^""]*)""[^>]*>\r?\n?([^<]*)</textarea>"))
                fields[Decode(m.Groups[1].Value)] = Decode(m.Groups[2].Value);
            foreach (Match m in Regex.Matches(Html, @"<select name=""([^""]*)""[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var selected = Regex.Match(m.Groups[2].Value, @"<option selected=""selected"" value=""([^""]*)""");
                // With no selected option, the first option's value is used, as a browser submits;
                // a select without options gives "".
                fields[Decode(m.Groups[1].Value)] = Decode(selected.Success ? selected.Groups[1].Value : Regex.Match(m.Groups[2].Value, @"value=""([^""]*)""").Groups[1].Value);
            }
            return fields;
        }

        /// <summary>
        /// id の要素の中のテキスト。
        /// </summary>
        public string Text(string id)
        {
            // The id is inserted into the regex unescaped. Only the text before the first child
            // tag is returned, and null when the id is absent.
            var m = Regex.Match(Html, "id=\"" + id + "\"[^>]*>([^<]*)<");
            return m.Success ? Decode(m.Groups[1].Value) : null;
        }

        /// <summary>
        /// GridView の各行の最初の列（選択リンクは除く）。
        /// </summary>
        public string[] FirstColumn(string grid = "GridView1")
        {
            var table = Regex.Match(Html, "<table[^>]*id=\"" + grid + "\".*?</table>", RegexOptions.Singleline).Value;
            // Only rows opening with a bare <tr> and a data cell match, so header rows are
            // skipped. The optional first cell holding the Select link is passed over.
            return Regex.Matches(table, @"<tr>\s*(?:<td><a[^>]*>Select</a></td>)?<td>([^<]*)</td>").Select(m => Decode(m.Groups[1].Value)).ToArray();
        }

        static string Decode(string s) => WebUtility.HtmlDecode(s);

        /// <summary>
        /// データ管理ページから表へ CSV をインポートする（表の行はすべて置き換わる）。
        /// </summary>
        public static void Import(string table, string csv)
        {
            // A fresh Browser is used each time, so no cookies from the test's own browser are
            // sent.
            new Browser().Get("Administration.aspx").Post("Button" + table + "Import", file: ("FileUpload" + table, csv));
        }
    }
}
