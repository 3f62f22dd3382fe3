// AjaxControlToolkit の代替（スタブ）: ページが使う ToolkitScriptManager と TextBoxWatermarkExtender だけを持つ。
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    /// <summary>
    /// ScriptManager そのものとして動くスクリプトマネージャーです。
    /// </summary>
    public class ToolkitScriptManager : ScriptManager
    {
    }

    /// <summary>
    /// 空の対象テキストボックスに透かし文字（placeholder）を表示します。
    /// </summary>
    public class TextBoxWatermarkExtender : Control
    {
        public string TargetControlID { get; set; }

        public string WatermarkText { get; set; }

        /// <summary>
        /// The watermark is only the HTML placeholder attribute, set at pre-render; the toolkit's
        /// extender draws it with its own client-side script behavior.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ((TextBox)NamingContainer.FindControl(TargetControlID)).Attributes["placeholder"] = WatermarkText;
        }
    }
}
