<%@ Control Language="C#" Inherits="flWeb.KursVerwaltung" AutoEventWireup="true" %>
<div id="Kursverwaltung" runat="server">
<h2>Kursverwaltung</h2>
<p>Kurse:<br /><asp:ListBox ID="Kurse" runat="server" Rows="6" AutoPostBack="true" OnInit="Kurse_Init" OnSelectedIndexChanged="KursTeilnehmer_Init" /></p>
<p>Teilnehmer:<br /><asp:ListBox ID="KursTeilnehmer" runat="server" Rows="8" AutoPostBack="true" OnSelectedIndexChanged="KursTeilnehmer_Changed" /></p>
<img id="flBild" runat="server" src="FotoDummyGross.png" alt="Foto" />
<p><asp:Button ID="KursNachrücker" runat="server" Text="Nachrücker aufnehmen" OnClick="Nachruecker_Click" /></p>
<p>Warnung:<br /><asp:TextBox ID="WarnText" runat="server" TextMode="MultiLine" Rows="3" Columns="60" />
   <asp:Button ID="KursWarnung" runat="server" Text="Warnen" OnClick="KursWarnung_Click" /></p>
<p>Abmeldung:<br /><asp:TextBox ID="RauswurfText" runat="server" TextMode="MultiLine" Rows="3" Columns="60" />
   <asp:Button ID="KursRauswurf" runat="server" Text="Aus dem Kurs nehmen" OnClick="KursRauswurf_Click" /></p>
<p><asp:Label ID="WarnungMeldung" runat="server" /></p>
</div>
