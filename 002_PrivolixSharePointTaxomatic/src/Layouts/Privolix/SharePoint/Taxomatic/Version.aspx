<%@ Page Language="C#" Inherits="Privolix.SharePoint.Taxomatic.Layouts.Privolix.SharePoint.Taxomatic.Version" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Taxomatic - version</title>
</head>
<body>
    <p>Taxomatic version <%= Privolix.SharePoint.Common.ServiceBase.Instance.GetAssemblyAttribute<System.Reflection.AssemblyFileVersionAttribute>(typeof(Privolix.SharePoint.Common.ServiceBase).Assembly).Version %></p>
</body>
</html>
