<%@ WebHandler Language="C#" Class="Privolix.SharePoint.Taxomatic.TaxomaticHandler" %>
