<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SetEmp.cs" Inherits="InquiryManager.SetEmp" ContentType="text/html; charset=utf-8" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>社員マスタ</title>
</head>
<body>
    <form id="form1" runat="server">
    <div>
        <asp:LinkButton ID="LinkButtonDefault" runat="server" PostBackUrl="~/Default.aspx">お問い合わせ</asp:LinkButton>
        <asp:LinkButton ID="LinkButtonSetEmp" runat="server" PostBackUrl="~/SetEmp.aspx">社員マスタ</asp:LinkButton>
    </div>
    <asp:MultiView ID="MultiView1" runat="server" ActiveViewIndex="0">
        <asp:View ID="View1" runat="server">
            社員ID <asp:TextBox ID="TextBoxEmpID" runat="server" />
            氏名 <asp:TextBox ID="TextBoxEmpName" runat="server" />
            部署 <asp:DropDownList ID="DropDownListEmpDepertment" runat="server" DataSourceID="sdsEmpDepertment"
                DataTextField="EmpDepertment" DataValueField="EmpDepertment" AppendDataBoundItems="true">
                <asp:ListItem />
            </asp:DropDownList>
            メモ <asp:TextBox ID="TextBoxMemo" runat="server" />
            <asp:Button ID="ButtonSearch" runat="server" Text="検索" OnClick="ButtonSearch_Click" />
            <asp:Button ID="ButtonNew" runat="server" Text="新規" OnClick="ButtonNew_Click" />
            <asp:GridView ID="GridView1" runat="server" DataSourceID="sdsEmp1" DataKeyNames="EmpID" AutoGenerateColumns="false"
                AutoGenerateSelectButton="true" OnSelectedIndexChanging="GridView1_SelectedIndexChanging">
                <Columns>
                    <asp:BoundField DataField="EmpID" HeaderText="社員ID" />
                    <asp:BoundField DataField="EmpName" HeaderText="氏名" />
                    <asp:BoundField DataField="EmpDepertment" HeaderText="部署" />
                </Columns>
            </asp:GridView>
            <asp:SqlDataSource ID="sdsEmp1" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT [EmpID], [EmpName], [EmpDepertment] FROM [TableEmp] ORDER BY [EmpDepertment], [EmpName]" />
            <asp:SqlDataSource ID="sdsEmpDepertment" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT DISTINCT [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] <> '' ORDER BY [EmpDepertment]" />
        </asp:View>
        <asp:View ID="View2" runat="server">
            <asp:LinkButton ID="LinkButtonGoList" runat="server" OnClick="LinkButtonGoList_Click">一覧へ戻る</asp:LinkButton>
            <asp:Label ID="LabelErrorMessage" runat="server" ForeColor="Red" Text="お問い合わせで使われている社員は削除できません。" />
            <asp:FormView ID="FormView1" runat="server" DataSourceID="sdsEmp2" DataKeyNames="EmpID" RenderOuterTable="false"
                OnItemInserted="FormView1_ItemInserted" OnItemDeleted="FormView1_ItemDeleted" OnItemDeleting="FormView1_ItemDeleting">
                <ItemTemplate>
                    社員ID: <asp:Label ID="LabelEmpID" runat="server" Text='<%# Eval("EmpID") %>' /><br />
                    氏名: <asp:Label ID="LabelEmpName" runat="server" Text='<%# Eval("EmpName") %>' /><br />
                    部署: <asp:Label ID="LabelEmpDepertment" runat="server" Text='<%# Eval("EmpDepertment") %>' /><br />
                    メモ: <asp:Label ID="LabelMemo" runat="server" Text='<%# Eval("Memo") %>' /><br />
                    <asp:Button ID="EditButton" runat="server" CommandName="Edit" Text="編集" />
                    <asp:Button ID="DeleteButton" runat="server" CommandName="Delete" Text="削除" OnClientClick="return confirm('削除しますか？');" />
                </ItemTemplate>
                <EditItemTemplate>
                    社員ID: <asp:Label ID="LabelEmpID" runat="server" Text='<%# Eval("EmpID") %>' /><br />
                    氏名: <asp:TextBox ID="TextBoxEmpName" runat="server" Text='<%# Bind("EmpName") %>' /><br />
                    部署: <asp:TextBox ID="TextBoxEmpDepertment" runat="server" Text='<%# Bind("EmpDepertment") %>' /><br />
                    メモ: <asp:TextBox ID="TextBoxMemo" runat="server" Text='<%# Bind("Memo") %>' TextMode="MultiLine" /><br />
                    <asp:Button ID="UpdateButton" runat="server" CommandName="Update" Text="更新" />
                    <asp:Button ID="UpdateCancelButton" runat="server" CommandName="Cancel" Text="キャンセル" />
                </EditItemTemplate>
                <InsertItemTemplate>
                    社員ID: <asp:TextBox ID="TextBoxEmpID" runat="server" Text='<%# Bind("EmpID") %>' /><br />
                    氏名: <asp:TextBox ID="TextBoxEmpName" runat="server" Text='<%# Bind("EmpName") %>' /><br />
                    部署: <asp:TextBox ID="TextBoxEmpDepertment" runat="server" Text='<%# Bind("EmpDepertment") %>' /><br />
                    メモ: <asp:TextBox ID="TextBoxMemo" runat="server" Text='<%# Bind("Memo") %>' TextMode="MultiLine" /><br />
                    <asp:Button ID="InsertButton" runat="server" CommandName="Insert" Text="登録" />
                    <asp:Button ID="InsertCancelButton" runat="server" CommandName="Cancel" Text="キャンセル" OnClick="InsertCancelButton_Click" />
                </InsertItemTemplate>
            </asp:FormView>
            <asp:SqlDataSource ID="sdsEmp2" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT [EmpID], [EmpName], [EmpDepertment], [Memo] FROM [TableEmp] WHERE [EmpID] = @EmpID"
                InsertCommand="INSERT INTO [TableEmp] ([EmpID], [EmpName], [EmpDepertment], [Memo]) VALUES (@EmpID, @EmpName, @EmpDepertment, @Memo)"
                UpdateCommand="UPDATE [TableEmp] SET [EmpName] = @EmpName, [EmpDepertment] = @EmpDepertment, [Memo] = @Memo WHERE [EmpID] = @EmpID"
                DeleteCommand="DELETE FROM [TableEmp] WHERE [EmpID] = @EmpID">
                <SelectParameters>
                    <asp:ControlParameter Name="EmpID" ControlID="GridView1" PropertyName="SelectedValue" />
                </SelectParameters>
            </asp:SqlDataSource>
            <h4>担当しているお問い合わせ</h4>
            <asp:GridView ID="GridViewUsed" runat="server" DataSourceID="sdsEmpUsed" AutoGenerateColumns="false">
                <Columns>
                    <asp:BoundField DataField="InquiryID" HeaderText="問い合わせID" />
                    <asp:BoundField DataField="Customer" HeaderText="客先" />
                    <asp:BoundField DataField="MachineType" HeaderText="機種" />
                </Columns>
            </asp:GridView>
            <asp:SqlDataSource ID="sdsEmpUsed" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT [InquiryID], [Customer], [MachineType] FROM [TableInquiry] WHERE [DesignerID] = @EmpID OR [SalespersonID] = @EmpID ORDER BY [InquiryID]">
                <SelectParameters>
                    <asp:ControlParameter Name="EmpID" ControlID="GridView1" PropertyName="SelectedValue" />
                </SelectParameters>
            </asp:SqlDataSource>
        </asp:View>
    </asp:MultiView>
    </form>
</body>
</html>
