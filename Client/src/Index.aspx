<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Index.aspx.cs" Inherits="Client.Index" %>

<!DOCTYPE html>
<html>
<head>
    <title>Skyline</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>
            Client: <asp:TextBox ID="txtClientName" runat="server" />
            Table: <asp:TextBox ID="txtTableName" runat="server" />
            <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" />
            <asp:Button ID="btnGetAttributes" runat="server" Text="Get attributes" OnClick="btnGetAttributes_Click" />
        </p>
        <asp:CheckBoxList ID="chkAttributes" runat="server" />
        <p>
            <asp:Button ID="btnQuery" runat="server" Text="Query" OnClick="btnQuery_Click" />
            <asp:Label ID="lblNumObj" runat="server" />
        </p>
        <asp:GridView ID="GridView1" runat="server" />
        <asp:Label ID="lblTest" runat="server" />
    </form>
</body>
</html>
