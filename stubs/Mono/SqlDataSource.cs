// Mono の System.Web の補い（スタブ）: .NET の SqlDataSourceView は挿入・更新・削除のイベントを起こす前に、値が null のパラメーターを
// DBNull に置き換えるが、Mono のものはしない。Web.config の tagMapping で asp:SqlDataSource をこのクラスに置き換える。
using System;
using System.Data.Common;
using System.Web;
using System.Web.UI.WebControls;

namespace MonoCompat
{
    public class SqlDataSource : System.Web.UI.WebControls.SqlDataSource
    {
        protected override SqlDataSourceView CreateDataSourceView(string viewName)
        {
            return new View(this, viewName, Context);
        }

        class View : SqlDataSourceView
        {
            public View(SqlDataSource owner, string name, HttpContext context) : base(owner, name, context)
            {
            }

            protected override void OnInserting(SqlDataSourceCommandEventArgs e)
            {
                // Nulls are replaced before the base call, so handlers of the Inserting event and
                // the executed command both see DBNull.
                ReplaceNullValues(e.Command);
                base.OnInserting(e);
            }

            protected override void OnUpdating(SqlDataSourceCommandEventArgs e)
            {
                ReplaceNullValues(e.Command);
                base.OnUpdating(e);
            }

            protected override void OnDeleting(SqlDataSourceCommandEventArgs e)
            {
                ReplaceNullValues(e.Command);
                base.OnDeleting(e);
            }

            static void ReplaceNullValues(DbCommand command)
            {
                foreach (DbParameter parameter in command.Parameters)
                {
                    if (parameter.Value == null)
                    {
                        parameter.Value = DBNull.Value;
                    }
                }
            }
        }
    }
}
