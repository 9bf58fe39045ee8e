<%@ Application Inherits="flWeb.Global" Language="C#" %>
