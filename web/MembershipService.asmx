<%@ WebService Language="C#" Class="MembershipService" %>
