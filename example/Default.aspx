<%@ Page Language="C#" %>
<%@ Register Assembly="FilterWebPart" Namespace="FilterWebPart" TagPrefix="fwp" %>
<script runat="server">
	// Mono's ASP.NET has no WebPartManager and its WebPart cannot render itself: render the part's child controls
	protected override void Render(HtmlTextWriter writer)
	{
		foreach (Control control in ((Control)Part).Controls)
			control.RenderControl(writer);
	}
</script>
<fwp:FilterWebPart ID="Part" runat="server" />
