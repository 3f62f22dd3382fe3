<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="InquiryManager._Default" ContentType="text/html; charset=utf-8" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>お問い合わせ</title>
</head>
<body>
    <form id="form1" runat="server">
    <ajaxToolkit:ToolkitScriptManager ID="ToolkitScriptManager1" runat="server" />
    <div>
        <asp:LinkButton ID="LinkButtonDefault" runat="server" PostBackUrl="~/Default.aspx">お問い合わせ</asp:LinkButton>
        <asp:LinkButton ID="LinkButtonSetEmp" runat="server" PostBackUrl="~/SetEmp.aspx">社員マスタ</asp:LinkButton>
    </div>
    <asp:MultiView ID="MultiView1" runat="server" ActiveViewIndex="0">
        <asp:View ID="View1" runat="server">
            問い合わせID <asp:TextBox ID="TextBoxInquiryID1" runat="server" />
            <asp:CompareValidator ID="CompareValidatorInquiryID" runat="server" ControlToValidate="TextBoxInquiryID1"
                Operator="DataTypeCheck" Type="Integer" ErrorMessage="整数を入力してください" />
            見積No <asp:TextBox ID="TextBoxEstimateNo1" runat="server" /><br />
            設計 <asp:DropDownList ID="DropDownListDesignerDepertment1" runat="server" DataSourceID="sdsDesignerDepertment1"
                DataTextField="EmpDepertment" DataValueField="EmpDepertment" AppendDataBoundItems="true" AutoPostBack="true"
                OnSelectedIndexChanged="DropDownListDesignerDepertment1_SelectedIndexChanged" OnDataBound="DropDownListDesignerDepertment1_DataBound">
                <asp:ListItem />
            </asp:DropDownList>
            <asp:DropDownList ID="DropDownListDesignerName1" runat="server" DataSourceID="sdsDesignerName1"
                DataTextField="EmpName" DataValueField="EmpID" AppendDataBoundItems="true" OnDataBound="DropDownListDesignerName1_DataBound">
                <asp:ListItem />
            </asp:DropDownList>
            営業 <asp:DropDownList ID="DropDownListSalespersonDepertment1" runat="server" DataSourceID="sdsSalespersonDepertment1"
                DataTextField="EmpDepertment" DataValueField="EmpDepertment" AppendDataBoundItems="true" AutoPostBack="true"
                OnSelectedIndexChanged="DropDownListSalespersonDepertment1_SelectedIndexChanged">
                <asp:ListItem />
            </asp:DropDownList>
            <asp:DropDownList ID="DropDownListSalespersonName1" runat="server" DataSourceID="sdsSalespersonName1"
                DataTextField="EmpName" DataValueField="EmpID" AppendDataBoundItems="true">
                <asp:ListItem />
            </asp:DropDownList><br />
            回答期限 <asp:TextBox ID="TextBoxResponseTimeLimitBegin1" runat="server" />
            <ajaxToolkit:TextBoxWatermarkExtender ID="TextBoxResponseTimeLimitBegin1_TextBoxWatermarkExtender" runat="server"
                TargetControlID="TextBoxResponseTimeLimitBegin1" WatermarkText="yyyy/mm/dd" />
            <asp:CustomValidator ID="CustomValidatorResponseTimeLimitBegin" runat="server" ControlToValidate="TextBoxResponseTimeLimitBegin1"
                OnServerValidate="CustomValidatorResponseTimeLimitBegin_ServerValidate" ErrorMessage="日付を入力してください" />
            ～ <asp:TextBox ID="TextBoxResponseTimeLimitEnd1" runat="server" />
            <ajaxToolkit:TextBoxWatermarkExtender ID="TextBoxResponseTimeLimitEnd1_TextBoxWatermarkExtender" runat="server"
                TargetControlID="TextBoxResponseTimeLimitEnd1" WatermarkText="yyyy/mm/dd" />
            <asp:CustomValidator ID="CustomValidatorResponseTimeLimitEnd" runat="server" ControlToValidate="TextBoxResponseTimeLimitEnd1"
                OnServerValidate="CustomValidatorResponseTimeLimitEnd_ServerValidate" ErrorMessage="日付を入力してください" />
            回答 <asp:DropDownList ID="DropDownListResponseStatus" runat="server">
                <asp:ListItem /><asp:ListItem>有</asp:ListItem><asp:ListItem>無</asp:ListItem>
            </asp:DropDownList><br />
            客先 <asp:TextBox ID="TextBoxCustomer1" runat="server" />
            機種 <asp:TextBox ID="TextBoxMachineType1" runat="server" />
            結果 <asp:TextBox ID="TextBoxInquiryResult1" runat="server" />
            依頼・回答・メモ <asp:TextBox ID="TextBoxRequestResponseMemo" runat="server" /><br />
            <asp:Button ID="ButtonSearch" runat="server" Text="検索" OnClick="ButtonSearch_Click" />
            <asp:Button ID="ButtonClear" runat="server" Text="クリア" OnClick="ButtonClear_Click" CausesValidation="false" />
            <asp:Button ID="ButtonNew" runat="server" Text="新規" OnClick="ButtonNew_Click" CausesValidation="false" />
            <asp:Label ID="LabelNumRows" runat="server" />
            <asp:GridView ID="GridView1" runat="server" DataSourceID="sdsInquiry1" DataKeyNames="InquiryID" AutoGenerateColumns="false"
                AutoGenerateSelectButton="true" AllowSorting="true" AllowPaging="true"
                OnSelectedIndexChanging="GridView1_SelectedIndexChanging" OnSorted="GridView1_Sorted" OnPageIndexChanged="GridView1_PageIndexChanged">
                <Columns>
                    <asp:BoundField DataField="InquiryID" HeaderText="問い合わせID" SortExpression="InquiryID" />
                    <asp:BoundField DataField="DesignerDepertment" HeaderText="設計部署" SortExpression="DesignerDepertment" />
                    <asp:BoundField DataField="DesignerName" HeaderText="設計者" SortExpression="DesignerName" />
                    <asp:BoundField DataField="SalespersonDepertment" HeaderText="営業部署" SortExpression="SalespersonDepertment" />
                    <asp:BoundField DataField="SalespersonName" HeaderText="営業担当" SortExpression="SalespersonName" />
                    <asp:BoundField DataField="ResponseTimeLimit" HeaderText="回答期限" SortExpression="ResponseTimeLimit" DataFormatString="{0:yyyy-MM-dd}" />
                    <asp:BoundField DataField="ResponseTime" HeaderText="回答日" SortExpression="ResponseTime" DataFormatString="{0:yyyy-MM-dd}" />
                    <asp:BoundField DataField="Customer" HeaderText="客先" SortExpression="Customer" />
                    <asp:BoundField DataField="MachineType" HeaderText="機種" SortExpression="MachineType" />
                    <asp:BoundField DataField="InquiryResult" HeaderText="結果" SortExpression="InquiryResult" />
                    <asp:BoundField DataField="ManHours" HeaderText="工数" SortExpression="ManHours" />
                    <asp:BoundField DataField="EstimateNo" HeaderText="見積No" SortExpression="EstimateNo" />
                </Columns>
            </asp:GridView>
            <asp:SqlDataSource ID="sdsInquiry1" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>" OnSelected="sdsInquiry1_Selected" />
            <asp:SqlDataSource ID="sdsDesignerDepertment1" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT DISTINCT [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] <> '' ORDER BY [EmpDepertment]" />
            <asp:SqlDataSource ID="sdsDesignerName1" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT [EmpID], [EmpName] FROM [TableEmp] ORDER BY [EmpName]" />
            <asp:SqlDataSource ID="sdsSalespersonDepertment1" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT DISTINCT [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] <> '' ORDER BY [EmpDepertment]" />
            <asp:SqlDataSource ID="sdsSalespersonName1" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT [EmpID], [EmpName] FROM [TableEmp] ORDER BY [EmpName]" />
        </asp:View>
        <asp:View ID="View2" runat="server">
            <asp:LinkButton ID="LinkButtonGoList" runat="server" OnClick="LinkButtonGoList_Click">一覧へ戻る</asp:LinkButton>
            <asp:FormView ID="FormView1" runat="server" DataSourceID="sdsInquiry2" DataKeyNames="InquiryID" RenderOuterTable="false"
                OnDataBound="FormView1_DataBound" OnItemDeleted="FormView1_ItemDeleted" OnItemInserted="FormView1_ItemInserted">
                <ItemTemplate>
                    問い合わせID: <asp:Label ID="LabelInquiryID2" runat="server" Text='<%# Eval("InquiryID") %>' /><br />
                    作成日: <asp:Label ID="LabelCreatedTime2" runat="server" /><br />
                    設計: <%# Eval("DesignerDepertment") %> <%# Eval("DesignerName") %><br />
                    営業: <%# Eval("SalespersonDepertment") %> <%# Eval("SalespersonName") %><br />
                    回答期限: <asp:Label ID="LabelResponseTimeLimit2" runat="server" /><br />
                    回答日: <asp:Label ID="LabelResponseTime2" runat="server" /><br />
                    客先: <%# Eval("Customer") %><br />
                    機種: <%# Eval("MachineType") %><br />
                    結果: <%# Eval("InquiryResult") %><br />
                    工数: <%# Eval("ManHours") %><br />
                    見積No: <%# Eval("EstimateNo") %><br />
                    依頼: <%# Eval("Request") %><br />
                    回答: <%# Eval("Response") %><br />
                    メモ: <%# Eval("Memo") %><br />
                    <asp:Button ID="EditButton" runat="server" CommandName="Edit" Text="編集" />
                    <asp:Button ID="DeleteButton" runat="server" CommandName="Delete" Text="削除" OnClientClick="return confirm('削除しますか？');" />
                </ItemTemplate>
                <EditItemTemplate>
                    問い合わせID: <%# Eval("InquiryID") %><br />
                    作成日: <asp:Label ID="LabelCreatedTime2" runat="server" /><br />
                    設計: <asp:DropDownList ID="DropDownListDesignerDepertment2" runat="server" DataSourceID="sdsDesignerDepertment2"
                        DataTextField="EmpDepertment" DataValueField="EmpDepertment" AppendDataBoundItems="true" AutoPostBack="true"
                        OnSelectedIndexChanged="DropDownListDesignerDepertment2_SelectedIndexChanged">
                        <asp:ListItem />
                    </asp:DropDownList>
                    <asp:DropDownList ID="DropDownListDesignerName2" runat="server" DataSourceID="sdsDesignerName2"
                        DataTextField="EmpName" DataValueField="EmpID" AppendDataBoundItems="true" /><br />
                    営業: <asp:DropDownList ID="DropDownListSalespersonDepertment2" runat="server" DataSourceID="sdsSalespersonDepertment2"
                        DataTextField="EmpDepertment" DataValueField="EmpDepertment" AppendDataBoundItems="true" AutoPostBack="true"
                        OnSelectedIndexChanged="DropDownListSalespersonDepertment2_SelectedIndexChanged">
                        <asp:ListItem />
                    </asp:DropDownList>
                    <asp:DropDownList ID="DropDownListSalespersonName2" runat="server" DataSourceID="sdsSalespersonName2"
                        DataTextField="EmpName" DataValueField="EmpID" AppendDataBoundItems="true" /><br />
                    回答期限: <asp:TextBox ID="TextBoxResponseTimeLimit2" runat="server" />
                    <asp:CustomValidator ID="CustomValidatorResponseTimeLimit" runat="server" ControlToValidate="TextBoxResponseTimeLimit2"
                        OnServerValidate="CustomValidatorResponseTimeLimit_ServerValidate" ErrorMessage="日付を入力してください" /><br />
                    回答日: <asp:TextBox ID="TextBoxResponseTime2" runat="server" />
                    <asp:CustomValidator ID="CustomValidatorResponseTime" runat="server" ControlToValidate="TextBoxResponseTime2"
                        OnServerValidate="CustomValidatorResponseTime_ServerValidate" ErrorMessage="日付を入力してください" /><br />
                    客先: <asp:TextBox ID="TextBoxCustomer2" runat="server" Text='<%# Bind("Customer") %>' /><br />
                    機種: <asp:TextBox ID="TextBoxMachineType2" runat="server" Text='<%# Bind("MachineType") %>' /><br />
                    結果: <asp:TextBox ID="TextBoxInquiryResult2" runat="server" Text='<%# Bind("InquiryResult") %>' /><br />
                    工数: <asp:TextBox ID="TextBoxManHours2" runat="server" Text='<%# Bind("ManHours") %>' /><br />
                    見積No: <asp:TextBox ID="TextBoxEstimateNo2" runat="server" Text='<%# Bind("EstimateNo") %>' /><br />
                    依頼: <asp:TextBox ID="TextBoxRequest2" runat="server" Text='<%# Bind("Request") %>' TextMode="MultiLine" /><br />
                    回答: <asp:TextBox ID="TextBoxResponse2" runat="server" Text='<%# Bind("Response") %>' TextMode="MultiLine" /><br />
                    メモ: <asp:TextBox ID="TextBoxMemo2" runat="server" Text='<%# Bind("Memo") %>' TextMode="MultiLine" /><br />
                    <asp:Button ID="UpdateButton" runat="server" CommandName="Update" Text="更新" />
                    <asp:Button ID="InsertCancelButton" runat="server" CommandName="Cancel" Text="キャンセル" CausesValidation="false" OnClick="InsertCancelButton_Click" />
                </EditItemTemplate>
            </asp:FormView>
            <asp:SqlDataSource ID="sdsInquiry2" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT TableInquiry.*, EmpDesigner.EmpDepertment AS DesignerDepertment, EmpDesigner.EmpName AS DesignerName, EmpSalesperson.EmpDepertment AS SalespersonDepertment, EmpSalesperson.EmpName AS SalespersonName FROM [TableInquiry] LEFT JOIN [TableEmp] AS EmpDesigner ON TableInquiry.DesignerID = EmpDesigner.EmpID LEFT JOIN [TableEmp] AS EmpSalesperson ON TableInquiry.SalespersonID = EmpSalesperson.EmpID WHERE [InquiryID] = @InquiryID"
                UpdateCommand="UPDATE [TableInquiry] SET [DesignerID] = @DesignerID, [SalespersonID] = @SalespersonID, [ResponseTimeLimit] = @ResponseTimeLimit, [ResponseTime] = @ResponseTime, [Customer] = @Customer, [MachineType] = @MachineType, [InquiryResult] = @InquiryResult, [ManHours] = @ManHours, [EstimateNo] = @EstimateNo, [Request] = @Request, [Response] = @Response, [Memo] = @Memo WHERE [InquiryID] = @InquiryID"
                DeleteCommand="DELETE FROM [TableInquiry] WHERE [InquiryID] = @InquiryID" OnUpdating="sdsInquiry2_Updating">
                <SelectParameters>
                    <asp:ControlParameter Name="InquiryID" ControlID="GridView1" PropertyName="SelectedValue" Type="Int32" />
                </SelectParameters>
                <UpdateParameters>
                    <asp:Parameter Name="DesignerID" Type="String" />
                    <asp:Parameter Name="SalespersonID" Type="String" />
                    <asp:Parameter Name="ResponseTimeLimit" Type="DateTime" />
                    <asp:Parameter Name="ResponseTime" Type="DateTime" />
                    <asp:Parameter Name="ManHours" Type="Double" />
                </UpdateParameters>
            </asp:SqlDataSource>
            <asp:SqlDataSource ID="sdsDesignerDepertment2" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT DISTINCT [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] <> '' ORDER BY [EmpDepertment]" />
            <asp:SqlDataSource ID="sdsDesignerName2" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT [EmpID], [EmpName] FROM [TableEmp] ORDER BY [EmpName]" />
            <asp:SqlDataSource ID="sdsSalespersonDepertment2" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT DISTINCT [EmpDepertment] FROM [TableEmp] WHERE [EmpDepertment] <> '' ORDER BY [EmpDepertment]" />
            <asp:SqlDataSource ID="sdsSalespersonName2" runat="server" ConnectionString="<%$ ConnectionStrings:ConnectionString %>"
                SelectCommand="SELECT [EmpID], [EmpName] FROM [TableEmp] ORDER BY [EmpName]" />
        </asp:View>
    </asp:MultiView>
    </form>
</body>
</html>
