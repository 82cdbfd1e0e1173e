<%@ WebService Language="C#" Class="FENVOZO.Lib.SingleSignOnServer.WebServices.MembershipService" %>
