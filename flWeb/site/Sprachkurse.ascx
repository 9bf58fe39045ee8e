<%@ Control Language="C#" Inherits="flWeb.Sprachkurse" AutoEventWireup="true" %>
<h2>Laufende Sprachkurse</h2>
<asp:ListBox ID="LaufendeSprachkurse" runat="server" Rows="8" AutoPostBack="true" OnInit="LaufendeSprachkurse_Init" OnSelectedIndexChanged="Sprachkurs_changed" />
<img id="flBild" runat="server" src="FotoDummyGross.png" alt="Foto" />
<table id="Details" runat="server"></table>
<p>Grund:<br /><asp:TextBox ID="SprachkursBeendenText" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /></p>
<p><asp:CheckBox ID="SprachKursBeendenWarteliste" runat="server" Text="auf die Warteliste" />
   <asp:Button ID="SprachkursBeenden" runat="server" Text="Teilnahme beenden" OnClick="SprachkursBeenden_Click" /></p>
<p><asp:Label ID="SprachkurseMeldung" runat="server" /></p>
<table id="Uebersicht" runat="server"></table>
