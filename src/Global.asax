<%@ Application Inherits="SyroRex.Global" Language="C#" %>
