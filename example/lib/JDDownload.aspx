<%@ Page Language="C#" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        IXTEREN.Navigation.WebUtil.AbrirArquivoPagDownload(this, false);
    }
</script>
