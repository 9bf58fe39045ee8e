<%@ Control Language="C#" Inherits="flWeb.Betreuung" AutoEventWireup="true" %>
<h2>Unbetreute Bewohner</h2>
<asp:ListBox ID="Unbetreute" runat="server" Rows="10" SelectionMode="Multiple" AutoPostBack="true" OnInit="Unbetreute_Init" OnSelectedIndexChanged="Unbetreute_Changed" />
<img id="flBild" runat="server" src="FotoDummyGross.png" alt="Foto" />
<p><asp:Button ID="BetreuungUebernehmen" runat="server" Text="Betreuung übernehmen" OnClick="BetreuungUebernehmen_Click" /></p>
<p><asp:Label ID="BetreuungMeldung" runat="server" /></p>
