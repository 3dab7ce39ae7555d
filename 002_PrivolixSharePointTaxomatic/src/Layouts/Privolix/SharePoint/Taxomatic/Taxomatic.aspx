<%@ Page Language="C#" Inherits="Privolix.SharePoint.Taxomatic.Taxomatic" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Taxomatic</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1>Taxomatic</h1>
        <div id="terms">Loading the term tree...</div>
    </form>
    <script type="text/javascript">
        // Each item holds one list of children: a store its groups, a group its term sets, a term
        // set or term its terms.
        function taxomaticList(items) {
            var list = document.createElement('ul');
            items.forEach(function (item) {
                var entry = document.createElement('li'), children = item.TaxonomyGroups || item.Termsets || item.Terms;
                entry.appendChild(document.createTextNode(item.Name));
                if (children && children.length) {
                    entry.appendChild(taxomaticList(children));
                }
                list.appendChild(entry);
            });
            return list;
        }

        window.onload = function () {
            // SharePoint names the proxy after the contract's namespace, Mono after the last part of
            // the contract's CLR namespace.
            var service = window.Privolix_SharePoint_Taxomatic ? Privolix_SharePoint_Taxomatic.ITaxomaticService : Service.ITaxomaticService;
            var target = document.getElementById('terms');
            service.GetTerms(function (result) {
                var response = JSON.parse(result);
                target.innerHTML = '';
                target.appendChild(response.IsSuccess ? taxomaticList(response.Payload) : document.createTextNode(response.FriendlyErrorMessage));
            }, function (error) {
                target.textContent = error.get_message();
            });
        };
    </script>
</body>
</html>
