<%@ Control Language="C#" Inherits="flWeb.FluechtlingInfo" AutoEventWireup="true" %>
<h2>Info</h2>
<asp:ListBox ID="Fluechtlinge" runat="server" Rows="10" AutoPostBack="true" OnInit="Fluechtlinge_Init" OnSelectedIndexChanged="Fluechtlinge_Changed" />
<img id="flBild" runat="server" src="FotoDummyGross.png" alt="Foto" />
<table id="Details" runat="server"></table>
