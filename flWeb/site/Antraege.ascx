<%@ Control Language="C#" Inherits="flWeb.Antraege" AutoEventWireup="true" %>
<h2>Anträge</h2>
<asp:ListBox ID="Fluechtlinge" runat="server" Rows="8" AutoPostBack="true" OnInit="Fluechtlinge_Init" OnSelectedIndexChanged="Fluechtlinge_Changed" />
<img id="flBild" runat="server" src="FotoDummyGross.png" alt="Foto" />
<table id="DetailsFlüchtling" runat="server"></table>
<asp:ListBox ID="AntragsListe" runat="server" Rows="6" AutoPostBack="true" OnSelectedIndexChanged="AntragsListe_Changed" />
<table id="DetailsVorgang" runat="server"></table>
<p><asp:Button ID="AntragBeginnen" runat="server" Text="Neuer Antrag" OnClick="AntragBeginnen_Click" /></p>
<p>Art:<br /><asp:ListBox ID="AntragsArten" runat="server" Rows="4" OnInit="Arten_Init" /></p>
<p>Text:<br /><asp:TextBox ID="AntragsText" runat="server" TextMode="MultiLine" Rows="4" Columns="60" Enabled="false" /></p>
<p><asp:Button ID="AntragSenden" runat="server" Text="Absenden" OnClick="AntragSenden_Click" Enabled="false" />
   <asp:Button ID="AntragAbbrechen" runat="server" Text="Abbrechen" OnClick="AntragAbbrechen_Click" Enabled="false" /></p>
<p><asp:Label ID="AntragMeldung" runat="server" /></p>
