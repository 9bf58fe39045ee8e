<%@ Page Language="C#" Inherits="flWeb.Default" AutoEventWireup="true" %>
<%@ Register TagPrefix="fl" TagName="Warnungen" Src="Warnung.ascx" %>
<%@ Register TagPrefix="fl" TagName="Sprachkurse" Src="Sprachkurse.ascx" %>
<%@ Register TagPrefix="fl" TagName="Betreuung" Src="Betreuung.ascx" %>
<%@ Register TagPrefix="fl" TagName="FluechtlingInfo" Src="FluechtlingInfo.ascx" %>
<%@ Register TagPrefix="fl" TagName="Antraege" Src="Antraege.ascx" %>
<%@ Register TagPrefix="fl" TagName="OffeneVorgaenge" Src="OffeneVorgaenge.ascx" %>
<%@ Register TagPrefix="fl" TagName="KursVerwaltung" Src="KursVerwaltung.ascx" %>
<%@ Register TagPrefix="fl" TagName="SprachPruefung" Src="SprachPruefung.ascx" %>
<%@ Register TagPrefix="fl" TagName="PasswortAendern" Src="PasswortAendern.ascx" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Aeneas</title></head>
<body>
<form id="Form1" runat="server">
  <div>
    Aeneas Flüchtlings-Manager, Stand <asp:Label ID="Version" runat="server" /> &middot; <asp:Label ID="AnwenderEintrag" runat="server" />
  </div>
  <div>
    <asp:Button ID="Warnungen" runat="server" Text="Warnungen" OnClick="Tab_Click" />
    <asp:Button ID="SprachKurse" runat="server" Text="Sprachkurse" OnClick="Tab_Click" />
    <asp:Button ID="Betreuung" runat="server" Text="Betreuung" OnClick="Tab_Click" />
    <asp:Button ID="Info" runat="server" Text="Info" OnClick="Tab_Click" />
    <asp:Button ID="Antraege" runat="server" Text="Anträge" OnClick="Tab_Click" />
    <asp:Button ID="OffeneVorgaenge" runat="server" Text="Offene Vorgänge" OnClick="Tab_Click" />
    <asp:Button ID="KursVerwaltung" runat="server" Text="Kursverwaltung" OnClick="Tab_Click" />
    <asp:Button ID="SprachPruefungen" runat="server" Text="Sprachprüfung" OnClick="Tab_Click" />
    <asp:Button ID="Passwort" runat="server" Text="Passwort" OnClick="Tab_Click" />
    <asp:Button ID="Abmelden" runat="server" Text="Abmelden" OnClick="LogOut_Click" />
  </div>
  <asp:MultiView ID="MainView" runat="server" ActiveViewIndex="0">
    <asp:View ID="vLogin" runat="server">
      <p><asp:Label ID="lMandantAuswahl" runat="server" Text="Mandant:" />
         <asp:DropDownList ID="MandantenAuswahl" runat="server" OnInit="Mandanten_Init" /></p>
      <p>Anmeldename: <input type="text" id="lgName" runat="server" /></p>
      <p>Passwort: <input type="password" id="lgPassword" runat="server" /></p>
      <p><asp:Button ID="btnLogin" runat="server" Text="Anmelden" OnClick="Login_Click" />
         <asp:Button ID="btnVergessen" runat="server" Text="Passwort vergessen" OnClick="Vergessen_Click" /></p>
      <p><asp:Label ID="LoginMeldung" runat="server" /></p>
    </asp:View>
    <asp:View ID="vWarnungen" runat="server"><fl:Warnungen ID="cWarnungen" runat="server" /></asp:View>
    <asp:View ID="vSprachKurse" runat="server"><fl:Sprachkurse ID="cSprachkurse" runat="server" /></asp:View>
    <asp:View ID="vBetreuung" runat="server"><fl:Betreuung ID="cBetreuung" runat="server" /></asp:View>
    <asp:View ID="vInfo" runat="server"><fl:FluechtlingInfo ID="cInfo" runat="server" /></asp:View>
    <asp:View ID="vAntraege" runat="server"><fl:Antraege ID="cAntraege" runat="server" /></asp:View>
    <asp:View ID="vOffeneVorgaenge" runat="server"><fl:OffeneVorgaenge ID="cOffeneVorgaenge" runat="server" /></asp:View>
    <asp:View ID="vKursVerwaltung" runat="server"><fl:KursVerwaltung ID="cKursVerwaltung" runat="server" /></asp:View>
    <asp:View ID="vSprachPruefungen" runat="server"><fl:SprachPruefung ID="cSprachPruefung" runat="server" /></asp:View>
    <asp:View ID="vPasswort" runat="server"><fl:PasswortAendern ID="cPasswort" runat="server" /></asp:View>
  </asp:MultiView>
</form>
</body>
</html>
