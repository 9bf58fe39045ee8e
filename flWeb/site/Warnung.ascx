<%@ Control Language="C#" Inherits="flWeb.Warnungen" AutoEventWireup="true" %>
<h2>Offene Warnungen</h2>
<asp:ListBox ID="OffeneWarnungen" runat="server" Rows="8" AutoPostBack="true" OnInit="OffeneWarnungen_Init" OnSelectedIndexChanged="OffeneWarnungen_Changed" />
<img id="flBild" runat="server" src="FotoDummyGross.png" alt="Foto" />
<p>Warnung:<br /><asp:TextBox ID="OWarnungAnmerkung" runat="server" TextMode="MultiLine" ReadOnly="true" Rows="4" Columns="60" /></p>
<p>Antwort:<br /><asp:TextBox ID="OWarnungAntwort" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></p>
<p><asp:CheckBox ID="WarnungWarteliste" runat="server" Text="auf die Warteliste" /></p>
<p><asp:Button ID="WarnungFortsetzen" runat="server" Text="Kurs fortsetzen" OnClick="WarnungFortsetzen_Click" />
   <asp:Button ID="WarnungBeenden" runat="server" Text="Kurs beenden" OnClick="WarnungBeenden_Click" /></p>
<p><asp:Label ID="OWarnungenMeldung" runat="server" /></p>
