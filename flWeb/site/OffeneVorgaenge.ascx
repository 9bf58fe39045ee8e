<%@ Control Language="C#" Inherits="flWeb.OffeneVorgaenge" AutoEventWireup="true" %>
<h2>Offene Vorgänge</h2>
<p>Bewohner:<br /><asp:ListBox ID="Bewohner" runat="server" Rows="6" AutoPostBack="true" OnInit="Bewohner_Init" OnSelectedIndexChanged="BewohnerWaehlen" /></p>
<p>Unterkünfte:<br /><asp:ListBox ID="Unterkuenfte" runat="server" Rows="6" AutoPostBack="true" OnInit="Unterkuenfte_Init" OnSelectedIndexChanged="UnterkunftWaehlen" /></p>
<p><asp:Label ID="VorgangLabel" runat="server" /></p>
<asp:ListBox ID="Vorgaenge" runat="server" Rows="6" AutoPostBack="true" OnSelectedIndexChanged="Vorgaenge_Waehlen" />
<p><asp:Label ID="VorgangMeldung" runat="server" /></p>
<p><asp:Label ID="OwnerLabel" runat="server" Text="Eintrag:" /> <asp:TextBox ID="Eintrag" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="2" Columns="60" /></p>
<p>Antrag:<br /><asp:TextBox ID="AntragsText" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="4" Columns="60" /></p>
<p>Bearbeitung:<br /><asp:TextBox ID="BearbeitungsVermerk" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="3" Columns="60" /></p>
<p>Verlauf:<br /><asp:TextBox ID="Historie" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="4" Columns="60" /></p>
<asp:Panel ID="BefehlsButtons" runat="server">
  <asp:Button ID="btnAbschießen" runat="server" Text="Abschließen" OnClick="VorgangAbschließen" />
  <asp:Button ID="btnBearbeitungsschritt" runat="server" Text="Bearbeitungsschritt" OnClick="VorgangBearbeiten" />
  <asp:Button ID="btnWeiterleiten" runat="server" Text="Weiterleiten" OnClick="VorgangWeiterleiten" />
</asp:Panel>
<asp:Panel ID="AbschließenDialog" runat="server" Visible="false">
  <p>Vermerk:<br /><asp:TextBox ID="AbschließenText" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /></p>
  <p><asp:Label ID="LblAbschließenKalender" runat="server" Text="Wiedervorlage:" /><asp:Calendar ID="AbschließenKalender" runat="server" /></p>
  <p><asp:Label ID="LblWeiterleitung" runat="server" Text="Weiterleiten an:" /><br /><asp:ListBox ID="Weiterleitung" runat="server" Rows="6" /></p>
  <p><asp:Button ID="AbschließenOK" runat="server" Text="OK" OnClick="OnOk" />
     <asp:Button ID="AbschließenCancel" runat="server" Text="Abbrechen" OnClick="OnCancel" /></p>
</asp:Panel>
