<%@ WebService Language="C#" Class="RoleService" %>
