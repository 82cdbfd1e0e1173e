<%@ WebService Language="C#" Class="FENVOZO.Lib.SingleSignOnServer.WebServices.RoleService" %>
