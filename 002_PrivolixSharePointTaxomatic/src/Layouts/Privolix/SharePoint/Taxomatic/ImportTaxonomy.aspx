<%@ Page Language="C#" Inherits="Privolix.SharePoint.Taxomatic.Layouts.Privolix.SharePoint.Taxomatic.ImportTaxonomy" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Taxomatic - Import taxonomy</title>
</head>
<body>
    <form id="form1" runat="server" action="Taxomatic.ashx?mode=import" enctype="multipart/form-data">
        <p>Choose a Taxomatic export file (.xml) to import.</p>
        <asp:FileUpload ID="filUpload" runat="server" />
        <asp:Button ID="btnUpload" runat="server" Text="Import" />
    </form>
</body>
</html>
