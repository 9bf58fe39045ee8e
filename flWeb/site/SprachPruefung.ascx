<%@ Control Language="C#" Inherits="flWeb.SprachPruefung" AutoEventWireup="true" %>
<h2>Sprachprüfung</h2>
<p>Kennnummer: <asp:TextBox ID="KennNummer" runat="server" />
   <asp:Button ID="KennNummerSuchen" runat="server" Text="Suchen" OnClick="KennNummerSuchen_Click" /></p>
<asp:ListBox ID="AuswahlListe" runat="server" Rows="6" AutoPostBack="true" OnSelectedIndexChanged="Auswahl_changed" />
<img id="flBild" runat="server" src="FotoDummyGross.png" alt="Foto" />
<p>Sprachniveau:<br /><asp:ListBox ID="SprachNiveau" runat="server" Rows="6" OnInit="SprachNiveau_Init" /></p>
<p><asp:CheckBox ID="Erfolgreich" runat="server" Text="erfolgreich" />
   <asp:CheckBox ID="Warteliste" runat="server" Text="auf die Warteliste" /></p>
<p><asp:CheckBox ID="TrotzdemSpeichern" runat="server" Text="trotzdem speichern" Visible="false" />
   <asp:Button ID="PruefungSpeichern" runat="server" Text="Speichern" OnClick="PruefungSpeichern_Click" /></p>
<p><asp:Label ID="Meldung" runat="server" /></p>
<table id="Uebersicht" runat="server"></table>
