<%@ Application Inherits="JaltaNex.Web.MvcApplication" Language="C#" %>
