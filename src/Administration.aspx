<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Administration.aspx.cs" Inherits="InquiryManager.Administration" ContentType="text/html; charset=utf-8" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>データ管理</title>
</head>
<body>
    <form id="form1" runat="server">
    <div>
        <asp:LinkButton ID="LinkButtonDefault" runat="server" PostBackUrl="~/Default.aspx">お問い合わせ</asp:LinkButton>
        <asp:LinkButton ID="LinkButtonSetEmp" runat="server" PostBackUrl="~/SetEmp.aspx">社員マスタ</asp:LinkButton>
    </div>
    <h3>お問い合わせ (TableInquiry)</h3>
    <asp:Button ID="ButtonInquiryExport" runat="server" Text="エクスポート" OnClick="ButtonInquiryExport_Click" />
    <asp:FileUpload ID="FileUploadInquiry" runat="server" />
    <asp:Button ID="ButtonInquiryImport" runat="server" Text="インポート" OnClick="ButtonInquiryImport_Click" />
    <asp:Button ID="ButtonInquiryClear" runat="server" Text="クリア" OnClick="ButtonInquiryClear_Click" OnClientClick="return confirm('削除しますか？');" />
    <asp:SqlDataSource ID="sdsInquiry" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
        SelectCommand="SELECT * FROM [TableInquiry] ORDER BY [InquiryID]" />
    <h3>社員 (TableEmp)</h3>
    <asp:Button ID="ButtonEmpExport" runat="server" Text="エクスポート" OnClick="ButtonEmpExport_Click" />
    <asp:FileUpload ID="FileUploadEmp" runat="server" />
    <asp:Button ID="ButtonEmpImport" runat="server" Text="インポート" OnClick="ButtonEmpImport_Click" />
    <asp:Button ID="ButtonEmpClear" runat="server" Text="クリア" OnClick="ButtonEmpClear_Click" OnClientClick="return confirm('削除しますか？');" />
    <asp:SqlDataSource ID="sdsEmp" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
        SelectCommand="SELECT * FROM [TableEmp] ORDER BY [EmpID]" />
    <p><asp:Label ID="LabelInfo" runat="server" /></p>
    </form>
</body>
</html>
