/*
 * Lets an admin page back up, restore and empty two database tables, an inquiry table and an
 * employee table, each reached through its own SqlDataSource. Export reads every row through the
 * data source, writes it as fully quoted CSV to a temp file and streams it to the browser as a
 * timestamped download. Import takes an uploaded file in that same CSV form and replaces the
 * table's contents inside one transaction. Clear deletes every row, and the six button handlers
 * only pick the table name, file prefix and controls passed to these three methods.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.VisualBasic.FileIO;
using System.Reflection;

namespace InquiryManager
{
    /// <summary>
    /// お問い合わせ記録の管理クラス
    /// </summary>
    public partial class Administration : System.Web.UI.Page
    {
        #region プロパティ

        #endregion

        #region イベントハンドラ

        /// <summary>
        /// ページ読み込み時に発生するメソッドです。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // POSTBACK以外の時
            if (!this.Page.IsPostBack)
            {
                // Assemblyタイトル、バージョン、著作権取得
                var title = (AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),typeof(AssemblyTitleAttribute));
                // The file version attribute is used here, not the assembly version, so the label
                // shows whatever AssemblyFileVersion holds.
                var version = (AssemblyFileVersionAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute));
                var copyright = (AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
                // ページにAssembly情報表示
                LabelInfo.Text = title.Title + " " + version.Version + " " + copyright.Copyright;
            }
        }

        /// <summary>
        /// tableName is not read here; the rows come from whatever SELECT the given SqlDataSource
        /// is configured with, and fileName is only the download name prefix. Every field is
        /// wrapped in quotes, and DBNull.ToString() gives an empty string, so a NULL column is
        /// written as "".
        /// </summary>
        protected void Export(string tableName, string fileName, SqlDataSource sds)
        {
            // 一時ファイル名をを生成
            string tempFilepath = Path.GetTempFileName();

            // 副処理用テンポラリ領域
            StringBuilder buf = new StringBuilder();

            // テーブルを取得
            DataView view = (DataView)sds.Select(new DataSourceSelectArguments());

            // 行単位で処理
            foreach (DataRow row in view.Table.Rows)
            {
                // "を出力
                buf.Append("\"");
                // 最初の項目を出力
                buf.Append(row[0].ToString().Replace("\"","\"\"").Replace("\r\n","_\r\n"));

                // 2列目から最後まで処理
                for (int i = 1; i < row.Table.Columns.Count; i++)
                {
                    // 項目内の改行(CRLF)の前に_を付ける
                    // 項目に"がはいていたら""(2つ)に置き換え
                    buf.Append("\",\"");
                    // Doubling quotes and appending "_" before each CRLF lets Import reverse the
                    // line-break step. Only CRLF gets the marker, so a bare LF or CR inside a
                    // value is written unchanged.
                    buf.Append(row[i].ToString().Replace("\"","\"\"").Replace("\r\n","_\r\n"));
                }

                // 最後の項目を処理して改行
                buf.AppendLine("\"");
            }

            // 一時ファイルにフォーマットした文字列を書き出し
            using (StreamWriter writer = new StreamWriter(tempFilepath))
            {
                // StreamWriter's default encoding is UTF-8 with no byte order mark, which matches
                // the UTF-8 reader used by Import.
                writer.Write(buf.ToString());
            }

            // 保存名称とダウンロードを設定
            Response.ContentType = "application/octet-stream";
            // With fileName "emp", the download is named emp_yyyyMMdd_HHmmss.csv, using the
            // server's local time when the request runs.
            Response.AddHeader("Content-Disposition", "attachment; filename = " + fileName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv");

            // データを送信
            Response.Flush();   // 現在バッファにあるすべてのデータを送る。
            // The second argument reads the file into memory before it is sent, so the temp file
            // can be deleted on the next line.
            Response.WriteFile(tempFilepath, true);   // 一時ファイルの内容をアウトプットに送る

            // 一時ファイル削除
            File.Delete(tempFilepath);

            // Ends the response so nothing from the page's normal rendering is appended after the
            // CSV bytes.
            Response.End();     // バッファを送信し、それ以上の処理を中止
        }

        /// <summary>
        /// Expects the CSV layout written by Export: fields in the same order as the table's
        /// columns, with "_" before each CRLF inside a value. All rows are replaced, not merged.
        /// </summary>
        protected void Import(string tableName, FileUpload fileUpload, SqlDataSource sds)
        {
            // アップロードファイルなしなら終了
            if (!fileUpload.HasFile)
            {
                // With no file posted, the table is left untouched.
                return;
            }

            // 一時ファイル名を生成
            string tempFilepath = Path.GetTempFileName();

            // アップロードしたファイルを取得して保存。
            HttpPostedFile file = fileUpload.PostedFile;
            // The upload is saved to disk because TextFieldParser is opened on a file path; the
            // finally block below removes it whether the import succeeds or throws.
            file.SaveAs(tempFilepath);

            // If any delete or insert throws, Commit is never reached, and the uncommitted
            // transaction is rolled back when the connection is disposed, so the old rows remain.
            try
            {
                // 削除と登録を1つのトランザクションで行い、途中で失敗したら元の行に戻す
                using (SqlConnection con = new SqlConnection(sds.ConnectionString))
                {
                    con.Open();
                    // The same transaction is passed to every command below; SqlClient rejects a
                    // command on this connection that is not enlisted in it.
                    SqlTransaction transaction = con.BeginTransaction();

                    // テーブル削除コマンド作成
                    sds.DeleteCommand = string.Format("DELETE FROM [{0}]", tableName);

                    // 削除実行
                    new SqlCommand(sds.DeleteCommand, con, transaction).ExecuteNonQuery();

                    // CSVファイルを開く
                    using (TextFieldParser parser = new TextFieldParser(tempFilepath, System.Text.Encoding.UTF8))
                    {
                        // 項目区切は","
                        parser.TextFieldType = FieldType.Delimited;
                        // Quoted fields are handled by the parser, which turns doubled quotes back
                        // into one.
                        parser.SetDelimiters(",");
                        // 項目の前後の空白は取り除かない
                        parser.TrimWhiteSpace = false;

                        // 一行ずつ
                        while (!parser.EndOfData)
                        {
                            // カンマ区切りで読み込み
                            string[] data = parser.ReadFields();

                            // 項目ごとに処理
                            for (int i = 0; i < data.Length; i++)
                            {
                                // 改行の前の_を取り除く
                                data[i] = data[i].Replace("_\r\n", "\r\n");
                            }

                            // 登録コマンド作成
                            sds.InsertParameters.Clear();
                            // SQL text is rebuilt for every line because the set of NULL positions
                            // can differ from row to row.
                            StringBuilder buf = new StringBuilder();
                            buf.Append(string.Format("INSERT INTO [{0}] VALUES (", tableName));
                            // An empty field becomes a NULL literal, so both a NULL and an empty
                            // string from the export come back as NULL.
                            if (data[0] == "")
                            {
                                buf.Append("NULL");
                            }
                            else
                            {
                                buf.Append("@p0");
                                // InsertParameters serves only as a list of name/value pairs; the
                                // values are copied into the SqlCommand further down.
                                sds.InsertParameters.Add(new Parameter("p0", TypeCode.String, data[0]));
                            }
                            // Parameter names follow the column index, so gaps can occur: fields
                            // "5","","abc" give VALUES (@p0,NULL,@p2) with p0 = "5" and p2 =
                            // "abc".
                            for (int i = 1; i < data.Length; i++)
                            {
                                if (data[i] == "")
                                {
                                    buf.Append(",NULL");
                                }
                                else
                                {
                                    buf.Append(",@p" + i);
                                    sds.InsertParameters.Add(new Parameter("p" + i, TypeCode.String, data[i]));
                                }
                            }
                            // No column list is given, so a line with more or fewer fields than
                            // the table has columns makes the insert fail and rolls back the whole
                            // import.
                            buf.Append(")");

                            // コマンド設定
                            sds.InsertCommand = buf.ToString();

                            // コマンド実行
                            SqlCommand cmd = new SqlCommand(sds.InsertCommand, con, transaction);
                            foreach (Parameter p in sds.InsertParameters)
                            {
                                // Each value is sent as a string, and SQL Server converts it to
                                // the column's type; a value that cannot be converted aborts the
                                // import.
                                cmd.Parameters.AddWithValue("@" + p.Name, p.DefaultValue);
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Reached only once every line has been inserted.
                    transaction.Commit();
                }
            }
            finally
            {
                // 一時ファイル削除
                File.Delete(tempFilepath);
            }
        }

        /// <summary>
        /// Runs through the data source's own connection without a transaction, and the table is
        /// emptied as soon as the statement runs.
        /// </summary>
        protected void Clear(string tableName, SqlDataSource sds)
        {
            // テーブル削除コマンド作成
            sds.DeleteCommand = string.Format("DELETE FROM [{0}]", tableName);

            // 削除実行
            sds.Delete();
        }

        /// <summary>
        /// Inquiryエクスポートクリック時に発生するメソッドです。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        protected void ButtonInquiryExport_Click(object sender, EventArgs e)
        {
            // Exports the inquiry table through sdsInquiry as inquiry_<timestamp>.csv.
            Export("TableInquiry","inquiry",sdsInquiry);
        }

        /// <summary>
        /// Inquiryインポートクリック時に発生するメソッドです。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        protected void ButtonInquiryImport_Click(object sender, EventArgs e)
        {
            // Replaces the inquiry table's rows with the file chosen in FileUploadInquiry.
            Import("TableInquiry", FileUploadInquiry, sdsInquiry);
        }
        
        /// <summary>
        /// Inquiryクリアクリック時に発生するメソッドです。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        protected void ButtonInquiryClear_Click(object sender, EventArgs e)
        {
            // Empties the inquiry table.
            Clear("TableInquiry", sdsInquiry);
        }

        /// <summary>
        /// Empエクスポートクリック時に発生するメソッドです。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        protected void ButtonEmpExport_Click(object sender, EventArgs e)
        {
            // Exports the employee table through sdsEmp as emp_<timestamp>.csv.
            Export("TableEmp", "emp", sdsEmp);
        }

        /// <summary>
        /// Empインポートクリック時に発生するメソッドです。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        protected void ButtonEmpImport_Click(object sender, EventArgs e)
        {
            // Replaces the employee table's rows with the file chosen in FileUploadEmp.
            Import("TableEmp", FileUploadEmp, sdsEmp);
        }

        /// <summary>
        /// Empクリアクリック時に発生するメソッドです。
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        protected void ButtonEmpClear_Click(object sender, EventArgs e)
        {
            // Empties the employee table.
            Clear("TableEmp", sdsEmp);
        }
        #endregion

        #region メソッド

        #endregion
    }
}
