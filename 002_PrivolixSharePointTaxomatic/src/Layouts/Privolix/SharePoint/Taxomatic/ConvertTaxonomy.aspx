<%@ Page Language="C#" Inherits="Privolix.SharePoint.Taxomatic.Layouts.Privolix.SharePoint.Taxomatic.ConvertTaxonomy" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Taxomatic - Convert taxonomy</title>
</head>
<body>
    <form id="form1" runat="server" action="Taxomatic.ashx?mode=convert" enctype="multipart/form-data">
        <p>Choose a Taxomatic export file (.xml) to convert.</p>
        <asp:FileUpload ID="filUpload" runat="server" />
        <asp:Button ID="btnUpload" runat="server" Text="Convert" />
    </form>
</body>
</html>
