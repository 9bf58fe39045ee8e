<%@ Control Language="C#" Inherits="flWeb.PasswortAendern" AutoEventWireup="true" %>
<h2>Passwort ändern</h2>
<p>Anmeldename: <asp:Label ID="AnmeldeName" runat="server" /></p>
<p>Neues Passwort: <input type="password" id="NeuesPassword1" runat="server" /></p>
<p>Wiederholung: <input type="password" id="NeuesPassword2" runat="server" /></p>
<p><asp:Button ID="btnPasswortAendern" runat="server" Text="Passwort ändern" OnClick="PasswortAendern_Click" /></p>
<p><asp:Label ID="PasswortAendernMeldung" runat="server" /></p>
